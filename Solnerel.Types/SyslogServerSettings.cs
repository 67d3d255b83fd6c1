/*
 * Syslog destination settings whose value equality counts the audit-log minimum level only while
 * audit logs are enabled. The hash follows the same rule, and the clone copies each field.
 */
using System;
using System.Runtime.Serialization;

namespace Solnerel.Types
{
    /// <summary>
    /// Settings for a syslog server
    /// </summary>
    [Serializable]
    [DataContract]
    public class SyslogServerSettings : IEquatable<SyslogServerSettings>, IDeepCloneable
    {
        /// <summary>
        /// Whether or not to enable prefixing audit logs with [Audit Log].
        /// </summary>
        [DataMember]
        public bool EnableAuditLogs { get; set; }

        /// <summary>
        /// The minimal level that an audit log will appear.
        /// </summary>
        [DataMember]
        public LogLevel AuditLogMinLevel { get; set; } = LogLevel.Info;

        /// <summary>
        /// The IP address of the syslog server.
        /// </summary>
        [DataMember]
        public string ServerAddress { get; set; }

        /// <summary>
        /// The port of the syslog server.
        /// </summary>
        [DataMember]
        public string ServerPort { get; set; } = "514";

        /// <summary>
        /// Indicates whether the Syslog protocol is BSD (use RFC 5424 format, otherwise).
        /// </summary>
        [DataMember]
        public bool BsdFormat { get; set; }

        public static bool operator ==(SyslogServerSettings left, SyslogServerSettings right)
        {
            if (ReferenceEquals(left, right))
                return true;
            if ((left is null) || (right is null))
                return false;
            return left.Equals(right);
        }

        public static bool operator !=(SyslogServerSettings left, SyslogServerSettings right)
            => !(left == right);

        public override bool Equals(object obj) => Equals(obj as SyslogServerSettings);

        public bool Equals(SyslogServerSettings other)
        {
            if (other is null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            if (GetType() != other.GetType())
                return false;

            // Compares the four fields that always matter. The string fields use ordinal ==, so a
            // null address and an empty address differ.
            var ret = EnableAuditLogs == other.EnableAuditLogs &&
                      ServerAddress == other.ServerAddress &&
                      ServerPort == other.ServerPort &&
                      BsdFormat == other.BsdFormat;

            // EnableAuditLogs already matches on both sides here, so the level is compared only
            // when both sides have audit logs on. Example: two disabled settings, one at Info and
            // one at Error, are equal.
            if (ret && EnableAuditLogs)
            {
                ret = AuditLogMinLevel == other.AuditLogMinLevel;
            }

            return ret;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = EnableAuditLogs.GetHashCode();
                hash = (hash << 2 | hash >> 30) + (ServerAddress?.GetHashCode() ?? 0);
                hash = (hash << 2 | hash >> 30) + (ServerPort?.GetHashCode() ?? 0);
                hash = (hash << 2 | hash >> 30) + BsdFormat.GetHashCode();
                // Mixes in the level only when audit logs are enabled. Settings that Equals treats
                // as equal despite different levels therefore also hash alike.
                if (EnableAuditLogs)
                {
                    hash = (hash << 2 | hash >> 30) + AuditLogMinLevel.GetHashCode();
                }
                else
                {
                    // The extra shift keeps the number of mixing steps the same as in the enabled
                    // branch.
                    hash = (hash << 2 | hash >> 30);
                }
                return hash;
            }
        }
        #region IDeepCloneable<T>

        /// <summary>
        /// Copies every property, including AuditLogMinLevel while audit logs are disabled. The
        /// clone keeps that level even though Equals ignores it.
        /// </summary>
        public virtual object DeepClone()
        {
            return new SyslogServerSettings
            {
                AuditLogMinLevel = AuditLogMinLevel,
                BsdFormat = BsdFormat,
                EnableAuditLogs = EnableAuditLogs,
                ServerAddress = ServerAddress,
                ServerPort = ServerPort
            };
        }
        #endregion
    }
}
