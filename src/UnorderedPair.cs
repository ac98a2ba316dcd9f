/*
 * A string pair whose equality ignores order, so ("a","b") equals ("b","a"), with hashing and
 * operators that agree with it. Neither item may be null, because Equals and GetHashCode call
 * methods on the items.
 */
using System;

public class UnorderedPair : Tuple<string, string>
{
    public UnorderedPair(string item1, string item2) : base(item1, item2) {
    }

    public virtual bool Equals(UnorderedPair rhs) {
        if (ReferenceEquals(rhs, null)){
            return false;
        }
        return (OrderedEquals(rhs) || UnorderedEquals(rhs)); 
    }

    public override bool Equals(object rhs) {
        
        // Any other type, including a plain Tuple with the same items, compares unequal.
        if (rhs == null) {
            return false;
        }
        return (rhs is UnorderedPair &&
                (Item1.Equals((rhs as UnorderedPair).Item1) && Item2.Equals(((rhs as UnorderedPair).Item2)) || 
                 Item1.Equals((rhs as UnorderedPair).Item2) && Item2.Equals(((rhs as UnorderedPair).Item1))));
    }

    public override int GetHashCode() {
        // The sum of the item hashes does not depend on order, so swapped pairs hash the same;
        // integer overflow simply wraps.
        return (Item1.GetHashCode() + Item2.GetHashCode()).GetHashCode();
    }

    public static bool operator ==(UnorderedPair lhs, UnorderedPair rhs) {
        // Two nulls are equal, and a null left side equals only a null right side.
        return ReferenceEquals(lhs, null) ? ReferenceEquals(rhs, null) : lhs.Equals(rhs);
    }
    public static bool operator !=(UnorderedPair lhs, UnorderedPair rhs) {
        return ReferenceEquals(lhs, null) ? !ReferenceEquals(rhs, null) : !lhs.Equals(rhs);
    }

    private bool OrderedEquals(UnorderedPair rhs) {
        return Item1.Equals(rhs.Item1) && Item2.Equals(rhs.Item2);
    }

    private bool UnorderedEquals(UnorderedPair rhs) {
        return Item1.Equals(rhs.Item2) && Item2.Equals(rhs.Item1);
    }
}
