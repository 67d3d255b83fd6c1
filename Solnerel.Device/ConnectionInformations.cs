/*
 * Describes a connection as either a guest or a master connection, each backed by its own
 * information object, with the role inferred from which object is non-null. Equality, hashing and
 * deep copying cover both objects, and UpdateConnectionInformations brings this instance into line
 * with another one, leaving at most one role populated and reusing the existing information object
 * when the role stays the same.
 */
using System;
using Utilities.Device;
using Solnerel.Types;
using NLogRef = NLog;

namespace Solnerel.Device
{
    public class ConnectionInformations : IEquatable<ConnectionInformations>, IDeepCloneable
    {
        /// <summary>
        /// Both roles come only from nullness; setting both properties directly makes both true, a
        /// state UpdateConnectionInformations never leaves behind.
        /// </summary>
        public bool IsGuestConnection { get { return GuestInformations != null; } }
        public bool IsMasterConnection { get { return MasterInformations != null; } }

        private static readonly LoggerExt Log = new LoggerExt(NLogRef.LogManager.GetCurrentClassLogger());

        public GuestConnectionInformations GuestInformations { get; set; }
        public MasterConnectionInformations MasterInformations { get; set; }

        public static bool operator ==(ConnectionInformations left, ConnectionInformations right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }

            if ((left is null) || (right is null))
            {
                return false;
            }

            return left.Equals(right);
        }

        public static bool operator !=(ConnectionInformations left, ConnectionInformations right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ConnectionInformations);
        }

        public bool Equals(ConnectionInformations other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (GetType() != other.GetType())
            {
                return false;
            }

            return (MasterInformations == other.MasterInformations) && (GuestInformations == other.GuestInformations);
        }

        public override int GetHashCode()
        {
            int hashCode = (GuestInformations?.GetHashCode() ?? 0);
            // MasterInformations?.GetHashCode() is a nullable int, so when MasterInformations is
            // null the whole sum is null and GetValueOrDefault returns 0 whatever
            // GuestInformations holds; otherwise the guest hash is shifted and mixed with the
            // master hash.
            hashCode = (((hashCode << 2) | (hashCode >> 30)) + (MasterInformations?.GetHashCode())).GetValueOrDefault();
            return hashCode;
        }

        public virtual object DeepClone()
        {
            return DeepClone(new ConnectionInformations());
        }

        public override string ToString()
        {
            return GetType().Name + ": " +
            $"GuestInformations = {GuestInformations?.ToString() ?? "none"}; " +
            $"MasterInformations = {MasterInformations?.ToString() ?? "none"}";
        }

        /// <summary>
        /// Guest is checked first, so a source with both roles set is treated as a guest
        /// connection. A null source, or one with neither role, clears both properties.
        /// </summary>
        public void UpdateConnectionInformations(ConnectionInformations connectionInformations)
        {
            if(connectionInformations != null)
            {
                if(connectionInformations.IsGuestConnection)
                {
                    MasterInformations = null;
                    if(GuestInformations is null)
                    {
                        // With no existing guest object a new one is built from the source's;
                        // otherwise the existing object is kept and given the source's data
                        // through UpdateGuestInformations.
                        GuestInformations = new GuestConnectionInformations(connectionInformations.GuestInformations);
                    }
                    else
                    {
                        GuestInformations.UpdateGuestInformations(connectionInformations.GuestInformations);
                    }
                }
                else
                {
                    if(connectionInformations.IsMasterConnection)
                    {
                        // Clearing the guest side keeps the two roles exclusive, as the guest
                        // branch does for the master side.
                        GuestInformations = null;
                        if(MasterInformations is null)
                        {
                            MasterInformations = new MasterConnectionInformations(connectionInformations.MasterInformations);
                        }
                        else
                        {
                            MasterInformations.UpdateMasterConnectionInformations(connectionInformations.MasterInformations);
                        }
                    }
                    else
                    {
                        GuestInformations = null;
                        MasterInformations = null;
                    }
                }
            }
            else
            {
                GuestInformations = null;
                MasterInformations = null;
            }
        }

        /// <summary>
        /// Each side is cloned through its own DeepClone; a null side stays null.
        /// </summary>
        protected ConnectionInformations DeepClone(ConnectionInformations obj)
        {
            obj.GuestInformations = GuestInformations?.DeepClone() as GuestConnectionInformations;
            obj.MasterInformations = MasterInformations?.DeepClone() as MasterConnectionInformations;
            return obj;
        }
    }
}
