using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ServiceStack;

namespace KVMClient
{
    public delegate void UnitDiscoveryEntryDelegate(UnitDiscoveryEntry unitDiscoveryEntry);
}

namespace KVMClient.Internal
{
    /// <summary>
    /// Contacts an address for the first time, to learn whether a unit of the given type is there.
    /// </summary>
    internal interface IUnitFirstContactClient
    {
        Task<UnitPresenceEntry> ContactUnitAsync(string unitTypeUrn, Uri uri, CancellationToken cancellationToken);
    }

    /// <summary>
    /// Discovers units in the background (UPnP) and hands each one found to a delegate.
    /// </summary>
    internal interface IBackgroundUnitDiscoveryProvider
    {
        bool BackgroundMonitoringActive { get; }

        HashSet<string> UnitTypeUrns { get; }

        void ActivateBackgroundMonitoring(UnitDiscoveryEntryDelegate unitDiscoveryEntryDelegate);

        void DeactivateBackgroundMonitoring();
    }

    /// <summary>
    /// A REST client of one unit's web services.
    /// </summary>
    internal interface IRestWebServiceClient
    {
        string UserName { get; set; }

        string Password { get; set; }

        TResponse Put<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout);

        TResponse Post<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout);

        TResponse Patch<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout);

        TResponse Delete<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout);

        TResponse Get<TResponse>(IReturn<TResponse> requestDto, TimeSpan? timeout);

        Task<TResponse> PutAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout);

        Task<TResponse> PostAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout);

        Task<TResponse> PatchAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout);

        Task<TResponse> DeleteAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout);

        Task<TResponse> GetAsync<TResponse>(IReturn<TResponse> requestDto, CancellationToken cancellationToken, TimeSpan? timeout);
    }
}
