/*
 * Abstract base for item info identified by a uuid, with value equality over the uuid, name,
 * connectability, wake-up ability, key combination and encryption flag. Subclasses implement
 * DeepClone by passing a new instance to the protected DeepClone, which copies these fields.
 */
using Solnerel.Types;

namespace Solnerel.Rx
{
    internal abstract class ListStoreItemInfo : System.IEquatable<ListStoreItemInfo>, IDeepCloneable
    {
        public abstract object DeepClone();

        public ListStoreItemInfo(string uuid)
        {
            Uuid = uuid;
        }

        public string Uuid { get; private set; }
        public bool AreAllStreamsEncrypted { get; protected set; } = true;
        public KeyCombination KeyCombination { get; protected set; } = KeyCombination.None;
        public bool IsConnectable { get; internal set; }
        public bool CanBeWakenUp { get; protected set; } = true;
        public string Name { get; protected set; }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ListStoreItemInfo);
        }

        public bool Equals(ListStoreItemInfo other)
        {
            // No == operator is declared in this class, so this is a reference null check.
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (this.GetType() != other.GetType()) return false;

            return Uuid == other.Uuid && Name == other.Name && IsConnectable == other.IsConnectable && CanBeWakenUp == other.CanBeWakenUp &&
                KeyCombination == other.KeyCombination && AreAllStreamsEncrypted == other.AreAllStreamsEncrypted;
        }

        public override int GetHashCode()
        {
            int hash = Uuid?.GetHashCode() ?? 0;
            unchecked
            {
                // A null Name makes the sum null, and the ?? resets hash to 0, discarding the
                // uuid's contribution; a null KeyCombination below does the same.
                hash = ((hash << 2 | hash >> 30) + Name?.GetHashCode()) ?? 0;
                hash = (hash << 2 | hash >> 30) + IsConnectable.GetHashCode();
                hash = (hash << 2 | hash >> 30) + CanBeWakenUp.GetHashCode();
                hash = ((hash << 2 | hash >> 30) + KeyCombination?.GetHashCode()) ?? 0;
                hash = (hash << 2 | hash >> 30) + AreAllStreamsEncrypted.GetHashCode();
            }
            return hash;
        }

        protected ListStoreItemInfo DeepClone(ListStoreItemInfo obj)
        {
            if (obj == null) return null;

            obj.Uuid = Uuid;
            obj.Name = Name;
            obj.IsConnectable = IsConnectable;
            obj.CanBeWakenUp = CanBeWakenUp;
            // The clone gets its own KeyCombination built from the active and dead keys; a null
            // one is replaced by KeyCombination.None.
            if (KeyCombination != null)
            {
                obj.KeyCombination = new KeyCombination(KeyCombination.ActiveKey, KeyCombination.DeadKeys);
            }
            else
            {
                obj.KeyCombination = KeyCombination.None;
            }
            obj.AreAllStreamsEncrypted = AreAllStreamsEncrypted;
            return obj;
        }
    }
}
