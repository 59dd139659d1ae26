using System.Runtime.CompilerServices;

/// <summary>
/// Reads an int-backed enum value as its int without boxing.
/// </summary>
public static class EnumInt32ToInt
{
	public static int Convert<TEnum>(TEnum value) where TEnum : struct
	{
		return Unsafe.As<TEnum, int>(ref value);
	}
}
