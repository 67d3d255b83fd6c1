namespace QUALETRO.Device.Command.ServiceInterface
{
    using System;
    using Solnerel.Types;
    using Utilities.Device;


    /// <summary>
    /// Get always returns fixed defaults, and Set always returns a default result without applying
    /// anything.
    /// </summary>
    internal static class SyslogAppender
    {
        public static LocalSyslogConfiguration GetLocal(DeviceProcess process)
        {
            return new LocalSyslogConfiguration() { Process = process, Level = LogLevel.All };
        }

        public static RemoteSyslogConfiguration GetRemote(DeviceProcess process)
        {
            return new RemoteSyslogConfiguration()
            {
                Process = process, Level = LogLevel.All, Host = new Uri("http://127.0.0.1"), Port = 514
            };
        }

        public static Result SetLocal(LocalSyslogConfiguration configuration)
        {
            return new Result();
        }

        public static Result SetRemote(RemoteSyslogConfiguration configuration)
        {
            return new Result();
        }
    }
}
