namespace Solnerel.Rx
{
    using System;

    using Solnerel.Device;
    using Solnerel.Types;


    /// <summary>
    /// Comprehensive Information related to a stream
    /// </summary>
    public class StreamInfo : IEquatable<StreamInfo>, IDeepCloneable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fixedInfo">Parameters which are fixed during the session</param>
        public StreamInfo(FixedStreamInfo fixedInfo)
        {
            // Fixed can only be set here and in DeepClone; the other three parts start as null and
            // are filled in later through their internal setters.
            this.Fixed = fixedInfo;
        }


        /// <summary>
        /// Default contructor, used by DeepCopy
        /// </summary>
        private StreamInfo()
        { }



        /// <summary>
        /// In session parameters that do not change - independent of the parameters of the connected sink
        /// </summary>
        public FixedStreamInfo Fixed { get; private set; }


        /// <summary>
        /// Dynamic parameters which may change over the lifetime - independent of the parameters of the connected sink
        /// </summary>
        public VariableStreamInfo Variable { get; internal set; }


        /// <summary>
        /// Lifetime connection related parameters
        /// </summary>
        public ConnectionInformations ConnectionInformation { get; internal set; }


        /// <summary>
        /// Parameters, established at the connection time
        /// </summary>
        public ParametersEtablishedAtConnectionTime AtConnectionTime { get; internal set; }



        #region Equality

        /// <inheritdoc/>
        public static bool operator ==(StreamInfo left, StreamInfo right)
        {
            // A reference match covers both sides being null, so two null operands compare as
            // equal.
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            // Only one side can be null at this point, and null never equals an instance.
            if ((left is null) || (right is null))
            {
                return false;
            }
            return left.Equals(right);
        }

        /// <inheritdoc/>
        public static bool operator !=(StreamInfo left, StreamInfo right)
        {
            return !(left == right);
        }

        /// <inheritdoc/>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as StreamInfo);
        }

        /// <inheritdoc/>
        public bool Equals(StreamInfo other)
        {
            // The null check comes first so that the GetType call below never runs on a null
            // reference.
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Requires the exact same runtime type, so a derived instance never equals a base
            // instance even if all four parts match.
            if (GetType() != other.GetType())
            {
                return false;
            }

            // Each part is compared with its type's == operator, so null parts are handled by
            // those operators.
            return (Fixed == other.Fixed)
                && (Variable == other.Variable)
                && (AtConnectionTime == other.AtConnectionTime)
                && (ConnectionInformation == other.ConnectionInformation);
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // The hash mixes the same four parts that Equals compares, so equal instances give
            // equal hashes.
            int hash = Fixed?.GetHashCode() ?? 0;
            hash = ((hash << 2 | hash >> 30) + Variable?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> 30) + AtConnectionTime?.GetHashCode()) ?? 0;
            hash = ((hash << 2 | hash >> 30) + ConnectionInformation?.GetHashCode()) ?? 0;
            return hash;
        }


        #endregion

        #region DeepClone

        /// <inheritdoc/>
        public virtual object DeepClone()
        {
            // Derived types override DeepClone() to pass their own new instance into
            // DeepClone(object), so this class's parts are copied into it.
            return DeepClone(new StreamInfo());
        }


        /// <inheritdoc/>
        public override string ToString()
        {
            // ConnectionInformation gets an explicit "null" text, while the other parts rely on
            // interpolation, which prints a null as an empty string.
            return $"{nameof(Fixed)} = {Fixed}, " +
                $"{nameof(Variable)} = {Variable}, " +
                $"{nameof(AtConnectionTime)} = {AtConnectionTime}, " +
                $"{nameof(ConnectionInformation)} = {ConnectionInformation?.ToString() ?? "null"}";
        }



        /// <inheritdoc cref="DeepClone()"/>
        protected virtual object DeepClone(object obj)
        {
            // An argument of another type is returned as it is, with nothing copied.
            if (obj is StreamInfo info)
            {
                info.AtConnectionTime = (AtConnectionTime?.DeepClone()) as ParametersEtablishedAtConnectionTime;
                info.Fixed = (Fixed?.DeepClone()) as FixedStreamInfo;
                info.Variable = (Variable?.DeepClone()) as VariableStreamInfo;
                info.ConnectionInformation = (ConnectionInformation?.DeepClone()) as ConnectionInformations;
            }
            return obj;
        }

        #endregion

    }
}
