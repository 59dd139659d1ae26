/*
 * Equality comparer for enums that compares and hashes their int values from
 * EnumInt32ToInt.Convert, and the hash is that int.
 */
using System.Collections.Generic;

internal struct FastEnumIntEqualityComparer<TEnum> : IEqualityComparer<TEnum> where TEnum : struct
{
    private int ToInt(TEnum en)
    {
        return EnumInt32ToInt.Convert<TEnum>(en);
    }

    public bool Equals(TEnum firstEnum, TEnum secondEnum)
    {
        return ToInt(firstEnum) == ToInt(secondEnum);
    }

    public int GetHashCode(TEnum firstEnum)
    {
        return ToInt(firstEnum);
    }
}
