namespace Solnerel.Rx
{
    using System;

    using Solnerel.Types;

    /// <summary>
    /// Parameters established and returned when a TCP connection establishment request is made.
    /// </summary>
    public class ParametersEtablishedAtConnectionTime : IDeepCloneable, IEquatable<ParametersEtablishedAtConnectionTime>
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ParametersEtablishedAtConnectionTime"/> class.
        /// </summary>
        /// <param name="basePort">Specifies the base port number for control commands.</param>
        /// <param name="netChannelBasePort">Specifies the base port number for "net channel" commands.</param>
        public ParametersEtablishedAtConnectionTime(int basePort, int netChannelBasePort)
        {
            BasePort = basePort;
            NetChannelBasePort = netChannelBasePort;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ParametersEtablishedAtConnectionTime"/> class.
        /// </summary>
        /// <param name="connectionRefused">Specifies when the connection was refused.</param>
        public ParametersEtablishedAtConnectionTime(bool connectionRefused)
        {
            this.ConnectionRefused = connectionRefused;
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="ParametersEtablishedAtConnectionTime"/> class from being created.
        /// </summary>
        private ParametersEtablishedAtConnectionTime()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets which port to use for regular control commands.
        /// </summary>
        public int BasePort { get; private set; }

        /// <summary>
        /// Gets network channel base port.
        /// </summary>
        public int NetChannelBasePort { get; private set; }

        /// <summary>
        /// Gets when the connection to the server was refused.
        /// </summary>
        public bool ConnectionRefused { get; private set; }

        #endregion

        /// <summary>
        /// Reference check first makes two nulls, or the same instance, compare equal without
        /// calling Equals.
        /// </summary>
        public static bool operator ==(ParametersEtablishedAtConnectionTime left, ParametersEtablishedAtConnectionTime right)
        {
            if (Object.ReferenceEquals(left, right))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }

            // Both are non-null here, so delegating to Equals cannot dereference null.
            return left.Equals(right);
        }

        public static bool operator !=(ParametersEtablishedAtConnectionTime left, ParametersEtablishedAtConnectionTime right)
        {
            return !(left == right);
        }

        /// <summary>
        /// A non-matching type becomes null through the cast, which Equals treats as not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ParametersEtablishedAtConnectionTime);
        }

        public bool Equals(ParametersEtablishedAtConnectionTime other)
        {
            // This calls the overloaded == operator, which returns false for a non-null this
            // against null without recursing.
            if (other == null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            // Exact type match keeps equality symmetric between this class and any subclass.
            if (this.GetType() != other.GetType())
            {
                return false;
            }

            return (this.BasePort == other.BasePort) && 
                (this.NetChannelBasePort == other.NetChannelBasePort) && 
                (this.ConnectionRefused == other.ConnectionRefused);
        }

        /// <summary>
        /// Each step rotates the running hash left by 2 bits before adding the next field, so equal
        /// values in different fields give different hashes. Example: base port 1 gives 1, rotated
        /// to 4, plus net channel port 2 gives 6.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = this.BasePort.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + this.NetChannelBasePort.GetHashCode();
            hash = ((hash << 2) | (hash >> (32 - 2))) + this.ConnectionRefused.GetHashCode();

            return hash;
        }

        /// <summary>
        /// Uses the private constructor, then copies every property through the protected overload.
        /// </summary>
        public virtual object DeepClone()
        {
            return this.DeepClone(new ParametersEtablishedAtConnectionTime());
        }

        public override string ToString()
        {
            return
                string.Format("{0} = {1}, ", nameof(this.BasePort), this.BasePort) +
                string.Format("{0} = {1}, ", nameof(this.NetChannelBasePort), this.NetChannelBasePort) +
                string.Format("{0} = {1}, ", nameof(this.ConnectionRefused), this.ConnectionRefused);
        }

        #region Implementation of generic DeepClone pattern - avoids the use of reflection.

        /// <summary>
        /// Subclasses can pass their own new instance here to reuse the field copying.
        /// </summary>
        protected ParametersEtablishedAtConnectionTime DeepClone(ParametersEtablishedAtConnectionTime obj)
        {
            obj.BasePort = this.BasePort;
            obj.NetChannelBasePort = this.NetChannelBasePort;
            obj.ConnectionRefused = this.ConnectionRefused;

            return obj;
        }

        #endregion
    }
}
