using System;
using System.Runtime.CompilerServices;

namespace KVMClient
{
    /// <summary>
    /// Abstract LoggerManager class to harness any 3rd party logging libraries with our
    /// framework.
    /// </summary>
    public static class LoggerManager
    {
        #region Constructors

        static LoggerManager()
        {
            // By default only Error and Fatal pass the level checks in LoggerDebug.
            LogLevel = LogLevel.Error;
            Separator = " | ";
        }

        #endregion

        #region Properties

        /// <summary>
        /// Property for accessing ILoggerFactory.
        /// </summary>
        public static ILoggerFactory LoggerFactory
        {
            get
            {
                // Double-checked creation makes a default factory on first use and keeps it. The
                // field is not volatile, so the lock is what makes the write visible to other
                // threads.
                if (factory == null)
                {
                    lock (factorySyncLock)
                    {
                        if (factory == null)
                        {
                            factory = new LoggerFactoryDebug();
                        }
                    }
                }

                return factory;
            }
            set
            {
                // Assigning null makes the next read create a new default factory.
                lock (factorySyncLock)
                {
                    factory = value;
                }
            }
        }

        /// <summary>
        /// Property for accessing ILogger2Factory; made on first use like LoggerFactory.
        /// </summary>
        public static ILogger2Factory Logger2Factory
        {
            get
            {
                lock (factorySyncLock)
                {
                    return factory2 ?? (factory2 = new Logger2FactoryDebug());
                }
            }
            set
            {
                lock (factorySyncLock)
                {
                    factory2 = value;
                }
            }
        }

        /// <summary>
        /// Separator for messages. Defaults to " | ".
        /// </summary>
        public static string Separator
        {
            get;
            set;
        }

        /// <summary>
        /// Debugging level logs can be suppressed using the setting.
        /// </summary>
        public static LogLevel LogLevel
        {
            get;
            set;
        }

        #endregion // Properties

        #region Methods

        /// <summary>
        /// Each call asks the factory again, so loggers obtained earlier keep the factory that was
        /// current when they were made.
        /// </summary>
        public static ILogger GetLogger(Type declaringType)
        {
            return LoggerFactory.GetLogger(declaringType);
        }

        public static ILogger GetLogger(string declaringTypeName)
        {
            return LoggerFactory.GetLogger(declaringTypeName);
        }

        /// <summary>
        /// An ILogger2 for the calling source file.
        /// </summary>
        public static ILogger2 GetLogger2([CallerFilePath] string declaringFilePath = "")
        {
            return Logger2Factory.GetLogger2(declaringFilePath);
        }
        #endregion //Methods

        #region Fields
        private static ILoggerFactory factory = null;
        private static ILogger2Factory factory2 = null;
        private static object factorySyncLock = new object();

        #endregion // Fields
    }
}
