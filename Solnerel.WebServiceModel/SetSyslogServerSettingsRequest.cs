/*
 * A POST /api/command/syslog/server request carrying new SyslogServerSettings, and a response
 * holding only a Result. Neither class uses DataContract, so every public property is serialized.
 */
using ServiceStack;
using ServiceStack.DataAnnotations;

using Solnerel.Types;

using ServiceStack.Web;

namespace Solnerel.WebServiceModel
{
	[Route("/api/command/syslog/server", "POST")]
	public class SetSyslogServerSettingsRequest : IReturn<SetSyslogServerSettingsResponse>
	{
		public Solnerel.Types.SyslogServerSettings Settings { get; set; }
	}

	public class SetSyslogServerSettingsResponse
	{
		public Solnerel.Types.Result Result { get; set; }
	}
}
