/*
 * GET requests that read the syslog configuration of one process, local or remote; each returns
 * the configuration type itself rather than a wrapper, so no ResponseStatus travels with it.
 */
using System;
using ServiceStack;
using Solnerel.Types;
using ssDataAnnotations = ServiceStack.DataAnnotations;
using System.Runtime.Serialization;

namespace Solnerel.WebServiceModel
{
	[Route("/api/command/syslog/local", "GET")]
	[ssDataAnnotations.Exclude(Feature.All)]

	[DataContract]
	public class GetLocalSyslogConfigurationRequest : IReturn<LocalSyslogConfiguration>
	{
		/// <summary>
		/// Selects which device process to read.
		/// </summary>
		[DataMember]
		public DeviceProcess Process { get; set; }
	}

	[Serializable]
	[Route("/api/command/syslog/remote", "GET")]
    [ssDataAnnotations.Exclude(Feature.All)]

    [DataContract]
	public class GetRemoteSyslogConfigurationRequest : IReturn<RemoteSyslogConfiguration>
	{
		[DataMember]
		public DeviceProcess Process { get; set; }
	}
}
