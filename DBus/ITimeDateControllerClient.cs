/*
 * Declares higher-level time settings, and only the NTP server setter reports success.
 */
using System;
using System.Threading.Tasks;

namespace DBus
{
    public interface ITimeDateControllerClient
    {
        Task SetNTPAsync(bool state);

        Task SetTimezoneAsync(string timeZone);

        Task<bool> SetNTPServerAddressAsync(string address);

        Task SetTimeAsync(DateTime newTime);
    }
}
