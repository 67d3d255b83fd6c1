/*
 * Describes a hotkey as one active key plus a set of dead keys, kept in a SortedSet so their order
 * and any duplicates never affect comparison or display. Every constructor and the deserialization
 * setter copy the supplied keys into a new sorted set, so the object does not share the caller's
 * collection. Equality and hashing both depend on the active key and the dead key set, which lets
 * a combination be looked up in the static reserved list or used as a dictionary key. ToString
 * gives a raw form for diagnostics, and ToFriendlyString a readable form that falls back to a
 * shared, replaceable text when no active key is set.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using System.Collections.Generic;
using ServiceStack;
using Utilities.Internal.Shared;

namespace Solnerel.Types
{
    /// <summary>
    /// Combination of zero or more 'dead' keys, e.g. the left Control key, and a single 'active' key, e.g. the F1 key.
    /// </summary>
    [DataContract]
    [Api(Description = "Combination of zero or more 'dead' keys (ex.: the left Control key) and a single 'active' key (ex.: the F1 key).")]
    public class KeyCombination : IEquatable<KeyCombination>
    {
        #region Windows Reserved
        /// <summary>
        /// Each entry pairs one active key with one or two specific modifiers, and left and right
        /// variants appear as separate entries because equality compares exact keys: a combination
        /// using LeftControl does not match an entry that lists only RightControl. Entries that use
        /// no modifier do not occur here.
        /// </summary>
        public static readonly IReadOnlyList<KeyCombination> WindowsReserved = new List<KeyCombination>()
        { //Windows resereved
            new KeyCombination(Key.LeftArrow,  new HashSet<Key>{ Key.LeftControl }),
            new KeyCombination(Key.LeftArrow,  new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.LeftArrow,  new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.LeftArrow,  new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.LeftArrow,  new HashSet<Key>{ Key.LeftShift}),
            new KeyCombination(Key.LeftArrow,  new HashSet<Key>{ Key.RightShift}),
            new KeyCombination(Key.RightArrow, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.RightArrow, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.RightArrow, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.RightArrow, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.RightArrow, new HashSet<Key>{ Key.LeftShift}),
            new KeyCombination(Key.RightArrow, new HashSet<Key>{ Key.RightShift}),
            new KeyCombination(Key.UpArrow, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.UpArrow, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.UpArrow, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.UpArrow, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.UpArrow, new HashSet<Key>{ Key.LeftShift}),
            new KeyCombination(Key.UpArrow, new HashSet<Key>{ Key.RightShift}),
            new KeyCombination(Key.DownArrow, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.DownArrow, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.DownArrow, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.DownArrow, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.DownArrow, new HashSet<Key>{ Key.LeftShift}),
            new KeyCombination(Key.DownArrow, new HashSet<Key>{ Key.RightShift}),
            new KeyCombination(Key.Insert, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.Insert, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.Insert, new HashSet<Key>{ Key.LeftShift}),
            new KeyCombination(Key.Insert, new HashSet<Key>{ Key.RightShift}),
            new KeyCombination(Key.Home, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.Home, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.End, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.End, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.Delete, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.Delete, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.Delete, new HashSet<Key>{ Key.LeftShift}),
            new KeyCombination(Key.Delete, new HashSet<Key>{ Key.RightShift}),
            new KeyCombination(Key.Delete, new HashSet<Key>{ Key.LeftControl, Key.LeftAlt}),
            new KeyCombination(Key.Delete, new HashSet<Key>{ Key.LeftControl, Key.RightAlt}),
            new KeyCombination(Key.Delete, new HashSet<Key>{ Key.RightControl, Key.LeftAlt}),
            new KeyCombination(Key.Delete, new HashSet<Key>{ Key.RightControl, Key.RightAlt}),
            new KeyCombination(Key.F1, new HashSet<Key>{ Key.LeftShift}),
            new KeyCombination(Key.F1, new HashSet<Key>{ Key.RightShift}),
            new KeyCombination(Key.F4, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.F4, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.F6, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.F6, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.F10, new HashSet<Key>{ Key.LeftShift}),
            new KeyCombination(Key.F10, new HashSet<Key>{ Key.RightShift}),
            new KeyCombination(Key.Minus, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.Minus, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.KeypadMinus, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.KeypadMinus, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.Escape, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.Escape, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.Escape, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.Escape, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.Tab, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.Tab, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.Tab, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.Tab, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.Tab, new HashSet<Key>{ Key.LeftShift}),
            new KeyCombination(Key.Tab, new HashSet<Key>{ Key.RightShift}),
            new KeyCombination(Key.Tab, new HashSet<Key>{ Key.LeftControl, Key.LeftShift}),
            new KeyCombination(Key.Tab, new HashSet<Key>{ Key.LeftControl, Key.RightShift}),
            new KeyCombination(Key.Tab, new HashSet<Key>{ Key.RightControl, Key.LeftShift}),
            new KeyCombination(Key.Tab, new HashSet<Key>{ Key.RightControl, Key.RightShift}),
            new KeyCombination(Key.KeypadTab, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.KeypadTab, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.KeypadTab, new HashSet<Key>{ Key.LeftShift}),
            new KeyCombination(Key.KeypadTab, new HashSet<Key>{ Key.RightShift}),
            new KeyCombination(Key.Enter, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.Enter, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.Enter, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.Enter, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.KeypadEnter, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.KeypadEnter, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.KeypadEnter, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.KeypadEnter, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.Return, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.Return, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.Backspace, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.Backspace, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.KeypadBackspace, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.KeypadBackspace, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.Spacebar, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.Spacebar, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.KeypadSpacebar, new HashSet<Key>{ Key.LeftAlt}),
            new KeyCombination(Key.KeypadSpacebar, new HashSet<Key>{ Key.RightAlt}),
            new KeyCombination(Key.A, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.A, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.C, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.C, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.F, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.F, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.G, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.G, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.N, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.N, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.O, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.O, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.P, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.P, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.S, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.S, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.V, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.V, new HashSet<Key>{ Key.RightControl}),
            new KeyCombination(Key.X, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.X, new HashSet<Key>{ Key.RightControl}),
             new KeyCombination(Key.Z, new HashSet<Key>{ Key.LeftControl}),
            new KeyCombination(Key.Z, new HashSet<Key>{ Key.RightControl})
        };
        #endregion

        /// <summary>
        /// Default constructor for deserializer.
        /// </summary>
        public KeyCombination()
        {
            // Unused marks the combination as unassigned (see IsAssigned), and the empty set keeps
            // deadKeys non-null so hashing and ToString can iterate it without a check.
            ActiveKey = Key.Unused;
            deadKeys  = new SortedSet<Key>();
        }

        public KeyCombination(Key activeKey, IEnumerable<Key> deadKeys)
        {
            ActiveKey       = activeKey;
            // Copies into a new sorted set, so repeated keys collapse into one and later changes
            // to the caller's collection have no effect; a null sequence makes the SortedSet
            // constructor throw ArgumentNullException.
            this.deadKeys   = new SortedSet<Key>(deadKeys);
        }

        public KeyCombination(Key activeKey)
        {
            ActiveKey       = activeKey;
            // Gives a combination with no dead keys, equal to one built from an empty key sequence
            // with the same active key.
            this.deadKeys   = new SortedSet<Key>();
        }

        /// <summary>
        /// Active key part of the key combination.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "ActiveKey", Description = "Active key part of the hotkey.", IsRequired = true)]
        [ApiAllowableValues("ActiveKey", typeof(Key))]
        public Key ActiveKey { get; private set; }

        /// <summary>
        /// Backing store for DeadKeys. Because it is sorted, iterating it always yields keys in Key
        /// order, which makes hashing and both string forms independent of how the keys were
        /// supplied. The private setter used during deserialization replaces the field with a
        /// sorted copy of the incoming values.
        /// </summary>
        private SortedSet<Key> deadKeys;
        /// <summary>
        /// Collection of dead key parts of the key combination.
        /// </summary>
        [DataMember]
        [ApiMember(Name = "DeadKeys", Description = "Collection of dead keys part of the hotkey.", AllowMultiple = true, IsRequired = true)]
        [ApiAllowableValues("DeadKeys", typeof(Key))]
        public IEnumerable<Key> DeadKeys { get { return deadKeys; } private set { deadKeys = new SortedSet<Key>(value); } }

        /// <summary>
        /// Casts to object before the null test so the check does not call this operator again; two
        /// null references are equal.
        /// </summary>
        public static bool operator ==(KeyCombination left, KeyCombination right)
        {
            if (object.ReferenceEquals(left, right))
            {
                return true;
            }
            if (((object)left == null) || ((object)right == null))
            {
                return false;
            }
            return left.Equals(right);
        }

        public static bool operator !=(KeyCombination left, KeyCombination right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Looks only at the active key, so a combination that has dead keys but an Unused active
        /// key still counts as unassigned.
        /// </summary>
        public bool IsAssigned()
        {
            return ActiveKey != Key.Unused;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as KeyCombination);
        }

        public bool Equals(KeyCombination other)
        {
            if ((object)other == null)
            {
                return false;
            }
            if (object.ReferenceEquals(this, other))
            {
                return true;
            }
            // Requires the exact same runtime type, so a derived instance never equals a base
            // instance even when all the keys match.
            if (this.GetType() != other.GetType())
            {
                return false;
            }
            if (ActiveKey == other.ActiveKey)
            {
                // When exactly one side has no set the two are unequal; when both lack one they
                // are equal, which the final else returns.
                if ((this.deadKeys == null) != (other.deadKeys == null))
                {
                    return false;
                }
                else if (this.deadKeys != null)
                {
                    // SetEquals ignores order and duplicates, so {LeftControl, LeftAlt} equals
                    // {LeftAlt, LeftControl}.
                    return this.deadKeys.SetEquals(other.deadKeys);
                }
                else
                {
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Folds the active key first and then each dead key in sorted order, shifting the running
        /// value left by two, ORing in its top bits and adding the next key's hash. The fixed
        /// iteration order of the SortedSet means two combinations that are equal under Equals
        /// always yield the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hc = 0;
            hc = (hc << 2 | hc >> (32 - 2)) + ActiveKey.GetHashCode();
            foreach (var deadKey in deadKeys)
            {
                hc = (hc << 2 | hc >> (32 - 2)) + deadKey.GetHashCode();
            }
            return hc;
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            // Produces output such as "Active key: 'F1' Dead keys: LeftShift ", with every dead
            // key followed by a space, including the last one.
            sb.Append("Active key: '"); sb.Append(ActiveKey.ToString()); sb.Append("' Dead keys: ");
            foreach (var deadKey in deadKeys)
            {
                sb.Append(deadKey.ToString()); sb.Append(' ');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Static, so setting it changes the text for every instance; it is used only when
        /// ToFriendlyString finds an Unused active key.
        /// </summary>
        public static string NoneKeyCombinationText { get; set; } = "None";

        public string ToFriendlyString()
        {
            var sb = new StringBuilder();

            // The null-conditional falls back to zero, so a missing set is handled the same way as
            // an empty one and no separator is written.
            if ((deadKeys?.Count ?? 0) > 0)
            {
                var formattedDeadKeys = new List<string>(deadKeys.Count);
                foreach (var deadKey in deadKeys)
                {
                    string dkStr = deadKey.ToString();
                    // Keeps the first character of the enum name unchanged and lower-cases
                    // whatever SplitOnCamelCase returns for the rest, so only the first character
                    // of each dead key keeps its capital.
                    formattedDeadKeys.Add($"{ dkStr[0] }{ dkStr.Substring(1).SplitOnCamelCase().ToLower() }");
                }

                sb.Append(string.Join(" + ", formattedDeadKeys));
                // Trailing separator before the active key, so dead keys and an active key F1
                // yield "<dead keys> + F1", and with no active key the text ends in " + " followed
                // by NoneKeyCombinationText.
                sb.Append(" + ");
            }

            if (ActiveKey != Key.Unused)
            {
                // The active key is written with its plain enum name, without the splitting and
                // lower-casing applied to dead keys.
                sb.Append(ActiveKey);
            }
            else
            {
                sb.Append(NoneKeyCombinationText);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Created once and shared by all readers, with an Unused active key and no dead keys, so
        /// it reports false from IsAssigned and equals any newly default-constructed instance.
        /// </summary>
        public static KeyCombination None { get; } = new KeyCombination();
    }
}
