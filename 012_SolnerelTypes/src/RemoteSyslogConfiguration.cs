/*
 * Extends the local syslog configuration with a remote Host, given as a Uri, and a Port. Both are
 * data members, so they are serialized along with the inherited settings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
    [DataContract]
    [SuppressMessage(
        "Microsoft.Maintainability",
        "CA1506:AvoidExcessiveClassCoupling",
        Justification = "Well, since these is API, this won't be changed")]
    public class RemoteSyslogConfiguration : LocalSyslogConfiguration
    {
        #region Public Instance Properties

        [DataMember]
        public Uri Host { get; set; }

        /// <summary>
        /// Stays at zero unless it is set.
        /// </summary>
        [DataMember]
        public int Port { get; set; }

        #endregion

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="RemoteSyslogConfiguration"/> class.</summary>
        public RemoteSyslogConfiguration()
        {
        }

        #endregion
    }
}
