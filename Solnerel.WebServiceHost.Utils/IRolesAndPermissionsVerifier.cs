using System.Collections.Generic;

namespace Solnerel.WebServiceHost.Utils
{
    /// <summary>
    /// Tells ADHelper which roles and permissions the local user repository grants an Active
    /// Directory account or group, and whether the groups still need to be searched.
    /// </summary>
    public interface IRolesAndPermissionsVerifier
    {
        (IEnumerable<string> roles, IEnumerable<string> permissions) GetUserRepoADRolesAndPermission(string account);

        bool IsVerificationStillNeeded(IEnumerable<string> roles);
    }
}
