/*
 * Value type around one ulong identifier. Equality, both operators and the hash all depend only on
 * that number, so copies with the same id compare equal and work as dictionary keys or set
 * members.
 */
using System;

namespace BIMVision
{
    /// <summary>
    /// Structure representing an object identifier in BIMVision.
    /// It encapsulates an unsigned long value used to uniquely identify objects within the API.
    /// The structure is IEquatable, so you can safely compare object identifiers.
    /// </summary>
    public struct OBJECT_ID : IEquatable<OBJECT_ID>
    {
        public ulong id;

        public override bool Equals(object obj)
        {
            // A boxed value of any other type, or null, gives false instead of throwing.
            if (obj is OBJECT_ID)
            {
                OBJECT_ID other = (OBJECT_ID) obj;
                return this.id == other.id;
            }
            else
            {
                return false;
            }
        }

        public bool Equals(OBJECT_ID other)
        {
            return this.id == other.id;
        }

        public override int GetHashCode()
        {
            // Equal ids always give equal hashes; the added constant changes no comparison.
            return 1877310944 + this.id.GetHashCode();
        }

        public static bool operator ==(OBJECT_ID lhs, OBJECT_ID rhs)
        {
            return (lhs.id == rhs.id);
        }

        public static bool operator !=(OBJECT_ID lhs, OBJECT_ID rhs)
        {
            return !(lhs.id == rhs.id);
        }
    }
}
