/*
 * Provides the process-wide entry point of the client: a lazily created singleton. Its constructor
 * checks the TLS setting and builds the Autofac container with contact, REST, context and
 * monitoring services. On Windows it also adds a background discovery provider loaded from a
 * sibling assembly. Afterwards every member works through IoCContainer.Instance: the setters push
 * values into the shared SV2Controller and refresh unit roles, the monitoring methods start,
 * resume or suspend the shared UnitsMonitor, and the scans feed discovered units into it. Dispose
 * clears the singleton and tears down the container.
 */
using Autofac;
using Autofac.Builder;
using KVMClient.Internal;

using ServiceStack;

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Net.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace KVMClient
{
    public sealed class UnitAccess : IDisposable
    {
        public static readonly RemoteCertificateValidationCallback ValidateRemoteCertificateDelegate =
            new RemoteCertificateValidationCallback(RestWebServiceClientBase.ValidateRemoteCertificate);

        private static object singletonLock = new object();
        private static UnitAccess instance = null;
        private bool isDisposed = false;
        private bool backgroundMonitoringFirstStart = true;

        private UnitAccess()
        {
            // Precondition: callers must OR Tls12 into ServicePointManager.SecurityProtocol before
            // the first Instance access. The throw leaves the static instance null, so a later
            // access after the setting is corrected constructs again.
            if(!ServicePointManager.SecurityProtocol.HasFlag(SecurityProtocolType.Tls12))
            {
                throw new InvalidOperationException($"{nameof(ServicePointManager)}.{nameof(ServicePointManager.SecurityProtocol)} must support TLS 1.2.{Environment.NewLine}Add \"{nameof(ServicePointManager)}.{nameof(ServicePointManager.SecurityProtocol)} |= {nameof(SecurityProtocolType)}.{nameof(SecurityProtocolType.Tls12)}\" in your code before calling this method.{Environment.NewLine}{nameof(SecurityProtocolType)}.{nameof(SecurityProtocolType.Tls12)} is supported with .NET framework 4.5.");
            }

            ServiceStack.Net40PclExportClient.Configure();

            #region Setup Ioc
            ContainerBuilder builder = new ContainerBuilder();

            // Lambda registrations without SingleInstance use Autofac's default of one new object
            // per resolve. Each resolve of the contact clients, the REST client or the context
            // retriever therefore yields a fresh instance.
            builder.Register((componentContext, parameterList) =>
            {
                return new UnicastSsdpUnitContactClient();
            }).As<IUnitFirstContactClient>();

            builder.Register((componentContext, parameterList) =>
            {
                return new UnicastSsdpUnitContactClient();
            }).As<IUnitContactClient>();

            builder.Register((componentContext, parameterList) =>
            {
                // The caller must supply a named parameter "uri" of type UnitUri when resolving.
                // Proxy is read when this lambda runs, so a proxy set later applies only to REST
                // clients resolved afterwards.
                return new RestWebServiceClientServiceJson(parameterList.Named<UnitUri>("uri"), Proxy);
            }).As<IRestWebServiceClient>();

            builder.Register((componentContext, parameterList) =>
            {
                // Both "uuid" and "uri" must be passed as named parameters; here "uri" is a plain
                // Uri, unlike the REST registration.
                var uuid = parameterList.Named<string>("uuid");
                var uri = parameterList.Named<Uri>("uri");
                return new Extio3ContextRetriever(uuid, uri);
            }).As<IContextRetriever>();

            // This one monitor is registered and also handed to the UnitsMonitor, so every resolve
            // of either type returns these same two objects.
            ContextAndPresenceMonitor contextAndPresenceMonitor = new ContextAndPresenceMonitor();
            builder.RegisterInstance(contextAndPresenceMonitor);

            builder.RegisterInstance(new UnitsMonitor(contextAndPresenceMonitor));

            // SingleInstance makes the controller get built once, on first resolve, with the
            // shared UnitsMonitor, so the setters below always reach the same controller.
            builder.Register(c => new SV2Controller(c.Resolve<UnitsMonitor>())).SingleInstance();

            var unitTypeUrnServiceList = new string[] { UnitURN.Extio3Tx };
            // Any platform other than Unix or MacOSX counts as Windows here.
            bool runningOnWindows = Environment.OSVersion.Platform != PlatformID.Unix && Environment.OSVersion.Platform != PlatformID.MacOSX;

            // In case the oprating system is Windows we try to register the Windows specific background unit discovery provider within the container.
            const string dllName = "KVMClient.Net.Windows.dll";

            if(!runningOnWindows)
            {
                builder.RegisterInstance(new UnitDiscoveryProviderNonWindows(unitTypeUrnServiceList)).As<IBackgroundUnitDiscoveryProvider>();
            }
            else
            {
                // The assembly is looked up beside the executing assembly. If it is absent, or if
                // loading, the type search or construction throws or finds nothing, no
                // IBackgroundUnitDiscoveryProvider is registered.
                string pathNameToServiceAssemblyWindows = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), dllName);
                if(File.Exists(pathNameToServiceAssemblyWindows))
                {
                    try
                    {
                        // The first type implementing the interface is taken. It needs a
                        // constructor accepting the string array of URNs, since Activator passes
                        // that array as its single argument.
                        Type type = Assembly.LoadFile(pathNameToServiceAssemblyWindows).GetTypes().FirstOrDefault(t => t.HasInterface(typeof(IBackgroundUnitDiscoveryProvider)));
                        if(type != null)
                        {
                            object instance = Activator.CreateInstance(type, new object[] { unitTypeUrnServiceList });
                            if(instance != null)
                            {
                                builder.RegisterInstance(instance).As<IBackgroundUnitDiscoveryProvider>();
                            }
                        }
                    }
                    catch(Exception)
                    {
                    }
                }
            }

            // Here we initialise our inversion of control container (since UWP framework needs that explicitely defined this way now
            IoCContainer.Initialize(builder.Build());
            #endregion
        }

        public static UnitAccess Instance
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the object exists,
                // and the inner test stops two threads that both saw null from constructing twice.
                if(instance == null)
                {
                    lock(singletonLock)
                    {
                        if(instance == null)
                        {
                            instance = new UnitAccess();
                        }
                    }
                }

                return instance;
            }
        }


        /// <summary>
        /// Resolves on every access. Because UnitsMonitor is a registered instance, this returns
        /// the same object until the container is disposed.
        /// </summary>
        public IUnitsMonitor Monitor => IoCContainer.Instance.Resolve<UnitsMonitor>();


        public Credentials SV2Credentials
        {
            set
            {
                // Dispose clients to empty authentication header.
                RestWebServiceClientServiceJson.DisposeClients();

                // Order: the client dispose call runs first, then the controller receives the new
                // credentials, and the role refresh runs last, with the controller already holding
                // them.
                IoCContainer.Instance.Resolve<SV2Controller>().Credentials = value;

                // We now need to update the http basic authentification header (SV1 uses http password authentification) 
                // and trigger a reset that will clear all the fetched role and token informations from the cached units.
                IoCContainer.Instance.Resolve<UnitsMonitor>().UpdateUserRoleForAllUnits();
            }
        }


        public string SV2Password
        {
            set
            {
                // Unlike SV2Credentials, this setter makes no client dispose call; it only updates
                // the controller and refreshes roles.
                IoCContainer.Instance.Resolve<SV2Controller>().Password = value;

                // We now need to update the http basic authentification header (SV1 uses http password authentification) 
                // and trigger a reset that will clear all the fetched role and token informations from the cached units.
                IoCContainer.Instance.Resolve<UnitsMonitor>().UpdateUserRoleForAllUnits();
            }
        }


        public SV2Controller SV2Controller => IoCContainer.Instance.Resolve<SV2Controller>();


        /// <summary>
        /// Read by the IRestWebServiceClient registration at each resolve; changing it does not
        /// alter REST clients created earlier.
        /// </summary>
        public IWebProxy Proxy
        {
            get;
            set;
        }


        public string AlternateCertificateValidationString
        {
            get;
            set;
        }


        public async Task StartMonitoringAsync(CancellationToken cancellationToken = default)
        {
            IBackgroundUnitDiscoveryProvider backgroundUnitDiscoveryProvider = IoCContainer.Instance.Resolve<IBackgroundUnitDiscoveryProvider>();
            UnitsMonitor unitsMonitor = IoCContainer.Instance.Resolve<UnitsMonitor>();

            // The first call activates background discovery, feeding it the monitor's
            // DiscoveryDelegate, and every later call resumes instead. StopMonitoringAsync leaves
            // the flag alone, so start, stop, start means activate, suspend, resume. The token is
            // used only on the resume path.
            if(backgroundMonitoringFirstStart == true)
            {
                backgroundUnitDiscoveryProvider.ActivateBackgroundMonitoring(unitsMonitor.DiscoveryDelegate);
                backgroundMonitoringFirstStart = false;
                await Task.Delay(0);
            }
            else
            {
                await unitsMonitor.ResumeMonitoringAsync(cancellationToken).ConfigureAwait(false);
            }
        }


        public async Task StopMonitoringAsync(CancellationToken cancelToken = default)
        {
            await IoCContainer.Instance.Resolve<UnitsMonitor>().SuspendMonitoringAsync(cancelToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Convenience overload scanning for both Solnerel transmitter and receiver URNs.
        /// </summary>
        public async Task<int> ScanAddressRangeAsync(IPV4AddressRange addressRange, CancellationToken cancellationToken, TimeSpan unitContactMaxWait, int maxConcurrentContactAttempts, IProgress<UnitDiscoveryEntry> discoveryProgress, IProgress<UnitIPProgressInfo> scanProgress)
        {
            // Scans for both the Extio3Tx and Extio3Rx URNs, passing addressRange as the address
            // sequence of the general overload.
            return await ScanAddressRangeAsync(new List<string>
                                     {
                                         UnitURN.Extio3Tx,
                                         UnitURN.Extio3Rx
                                     }, addressRange, cancellationToken, unitContactMaxWait, maxConcurrentContactAttempts, discoveryProgress, scanProgress).ConfigureAwait(false);
        }

        public async Task<int> ScanAddressRangeAsync(List<string> unitTypeUrns, IEnumerable<Uri> addresses, CancellationToken cancellationToken, TimeSpan unitContactMaxWait, int maxConcurrentContactAttempts, IProgress<UnitDiscoveryEntry> discoveryProgress, IProgress<UnitIPProgressInfo> scanProgress)
        {
            UnitsMonitor monitor = IoCContainer.Instance.Resolve<UnitsMonitor>();

            // Each discovered unit goes first to the monitor's DiscoveryDelegate and then to the
            // caller's progress. Progress<T> posts this callback to the synchronization context
            // current when it is created, or to the thread pool if there is none.
            Progress<UnitDiscoveryEntry> progress = new Progress<UnitDiscoveryEntry>(unit =>
            {
                monitor?.DiscoveryDelegate?.Invoke(unit);
                discoveryProgress?.Report(unit);
            });

            return await AddressRangeScanner.ScanAsync(unitTypeUrns, addresses, cancellationToken, unitContactMaxWait, maxConcurrentContactAttempts, progress, scanProgress).ConfigureAwait(false);
        }

        public void DisposeClients()
        {
            RestWebServiceClientServiceJson.DisposeClients();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if(isDisposed == false)
            {
                if(disposing == true)
                {
                    // The static instance is cleared under the same lock that Instance uses, so a
                    // later Instance access builds a new UnitAccess and a new container.
                    if(instance != null)
                    {
                        lock(singletonLock)
                        {
                            if(instance != null)
                            {
                                instance = null;
                                (IoCContainer.Instance.ResolveOptional<IBackgroundUnitDiscoveryProvider>() as IDisposable)?.Dispose();
                                // Monitor resolves through the container, so this call must come
                                // before IoCContainer.Dispose. ResolveOptional above yields null
                                // instead of throwing when no discovery provider was registered,
                                // as on Windows without the extra assembly.
                                Monitor?.Dispose();
                                IoCContainer.Dispose();
                            }
                        }
                    }
                }

                // Set even when disposing is false, so any later Dispose call does nothing.
                isDisposed = true;
            }
        }
    }
}
