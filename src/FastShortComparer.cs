/*
 * Compares shorts with == and uses each value itself as its hash code.
 */
using System.Collections.Generic;

internal struct FastShortComparer : IEqualityComparer<short>
{
    public bool Equals(short s1, short s2)
    {
        return s1 == s2;
    }

    public int GetHashCode(short s)
    {
        return s;
    }
}
