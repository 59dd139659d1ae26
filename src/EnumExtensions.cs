/*
 * Flag helpers for any enum that widen values to long, so the same bit operations serve every
 * underlying integer type. Setting and clearing both route through SetFlags(value, flags, on), and
 * the results are turned back into the enum with Enum.ToObject. GetFlags tests each declared
 * member against the value with IsFlagSet.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class EnumExtensions
{
    public static bool IsFlagSet<T>(this T value, T flag) where T : struct
    {
        long lValue = Convert.ToInt64(value);
        long lFlag = Convert.ToInt64(flag);
        // Any overlap counts, so a multi-bit flag matches when even one of its bits is set, and a
        // zero-valued flag never matches.
        return (lValue & lFlag) != 0;
    }

    public static IEnumerable<T> GetFlags<T>(this T value) where T : struct
    {
        foreach (T flag in Enum.GetValues(typeof(T)).Cast<T>())
        {
            if (value.IsFlagSet(flag))
                yield return flag;
        }
    }

    public static T SetFlags<T>(this T value, T flags, bool on) where T : struct
    {
        long lValue = Convert.ToInt64(value);
        long lFlag = Convert.ToInt64(flags);
        if (on)
        {
            lValue |= lFlag;
        }
        else
        {
            // Example: value 0b0111 with flags 0b0010 gives 0b0101.
            lValue &= (~lFlag);
        }
        return (T)Enum.ToObject(typeof(T), lValue);
    }

    public static T SetFlags<T>(this T value, T flags) where T : struct
    {
        return value.SetFlags(flags, true);
    }

    public static T ClearFlags<T>(this T value, T flags) where T : struct
    {
        return value.SetFlags(flags, false);
    }

    public static T CombineFlags<T>(this IEnumerable<T> flags) where T : struct
    {
        long lValue = 0;
        foreach (T flag in flags)
        {
            long lFlag = Convert.ToInt64(flag);
            lValue |= lFlag;
        }
        return (T)Enum.ToObject(typeof(T), lValue);
    }
}
