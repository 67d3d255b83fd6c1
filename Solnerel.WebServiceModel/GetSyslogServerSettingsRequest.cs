/*
 * A GET /api/command/syslog/server request with no parameters, and a response holding a Result and
 * the current SyslogServerSettings. Neither class uses DataContract, so every public property is
 * serialized.
 */
using ServiceStack;
using ServiceStack.DataAnnotations;

using Solnerel.Types;

using ServiceStack.Web;

namespace Solnerel.WebServiceModel
{
	[Route("/api/command/syslog/server", "GET")]
	public class GetSyslogServerSettingsRequest : IReturn<GetSyslogServerSettingsResponse>
	{
	}

	public class GetSyslogServerSettingsResponse
	{
		public Solnerel.Types.Result Result { get; set; }
		public Solnerel.Types.SyslogServerSettings Settings { get; set; }
	}
}
