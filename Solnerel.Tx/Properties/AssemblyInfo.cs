// log4net reads its configuration from log4net.config beside the program.
[assembly: log4net.Config.XmlConfigurator(ConfigFile = "log4net.config", Watch = true)]
