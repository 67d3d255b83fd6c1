namespace Solnerel.Rx
{
    using System.Collections.Generic;
    using Solnerel.Device;
    using Solnerel.Device.Interfaces;
    using Solnerel.Types;
    using Gtk;

    /// <summary>
    /// Contains properties for data, needed for initialization of splash screen.
    /// </summary>
    public class InitDataSet
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InitDataSet"/> class.
        /// </summary>
        /// <param name="className">Actually referencing class name</param>
        /// <param name="receiver">Current receiver controller.</param>
        /// <param name="builder">Gtk builder.</param>
        /// <param name="commonInformation">Common information parameter.</param>
        /// <param name="rxInformation">Rx information parameter.</param>
        /// <param name="commonSettings">Common settings.</param>
        /// <param name="rxSettings">Rx settings.</param>
        /// <param name="autoLoginUsername">Login name used for auto logout.</param>
        /// <param name="secureSnapshot">Device status while in secure environment.</param>
        /// <param name="controllersByTypeName">Dictionary containing all existing controller instances of the current process.</param>
        public InitDataSet(
            string className,
            IReceiverController receiver,
            Builder builder,
            CommonInformation commonInformation,
            RxInformation rxInformation,
            CommonSettings commonSettings,
            RxSettings rxSettings,
            string autoLoginUsername,
            (SecureUnitSnapshot SecureUnitSnapshot, bool IsAbleToShowSecureInfoDialog) secureSnapshot,
            Dictionary<string, IController> controllersByTypeName)
        {
            this.ClassName = className;
            this.Receiver = receiver;
            this.GtkBuilder = builder;

            this.LatestCommonInformation = commonInformation;
            this.LatestRxInformation = rxInformation;
            this.LatestCommonSettings = commonSettings;
            this.LatestRxSettings = rxSettings;
            this.AutoLoginUsername = autoLoginUsername;
            // The flag tells whether the secure-information dialog may be shown together with the
            // snapshot.
            this.SpecialSnapshot = secureSnapshot;
            // The dictionary is kept as passed, so changes made to it elsewhere are visible
            // through this property.
            this.ControllersByTypeName = controllersByTypeName;
        }

        /// <summary>
        /// Gets the calling class name.
        /// </summary>
        public string ClassName { get; }

        /// <summary>
        /// Gets the Receiver controller instance
        /// </summary>
        public IReceiverController Receiver { get; }

        /// <summary>
        /// Gets the gtk builder.
        /// </summary>
        public Builder GtkBuilder { get; }

        /// <summary>
        /// Gets the latest saved common information.
        /// </summary>
        public CommonInformation LatestCommonInformation { get; }

        /// <summary>
        /// Gets the latest saved Rx information.
        /// </summary>
        public RxInformation LatestRxInformation { get; }

        /// <summary>
        /// Gets the latest saved common settings.
        /// </summary>
        public CommonSettings LatestCommonSettings { get; }

        /// <summary>
        /// Gets the latest saved Rx settings.
        /// </summary>
        public RxSettings LatestRxSettings { get; }

        /// <summary>
        /// Gets the login name for auto logout.
        /// </summary>
        public string AutoLoginUsername { get; }

        /// <summary>
        /// Gets the device status while in secure environment.
        /// </summary>
        public (SecureUnitSnapshot SecureUnitSnapshot, bool IsAbleToShowSecureInfoDialog) SpecialSnapshot { get; }

        /// <summary>
        /// Gets the dictionary containing all existing controller instances of the current process.
        /// </summary>
        public Dictionary<string, IController> ControllersByTypeName { get; }
    }
}
