/*
 * Holds a float only in scrambled form: the value is widened to double, its 64-bit pattern has its
 * halves swapped by BitHelper.RotatingLong, and the result is XORed with a key taken from the
 * clock at type initialization; reading reverses these steps.
 */
using System;

/// <summary>
/// Secure float (xor with date-based key, key is different for same values)
/// </summary>
[Serializable]
public struct SecureFloat
{
    private long _safe;
    /// <summary>
    /// A stored _safe decodes correctly only under the same key, so a value serialized in one
    /// process may read back differently in another.
    /// </summary>
    private static readonly long _key = DateTime.Now.ToBinary();

    static SecureFloat()
    {
        Zero = new SecureFloat(0);
        One = new SecureFloat(1);
        MinusOne = new SecureFloat(-1);
    }

    public SecureFloat(float value)
    {
        _safe = GetSafeFromValue(value);
    }

    public float Value
    {
        get
        {
            return GetValueFromSafe(_safe);
        }
        set
        {
            _safe = GetSafeFromValue(value);
        }
    }

    private static long GetSafeFromValue(float value)
    {
        return BitHelper.RotatingLong(BitConverter.DoubleToInt64Bits(value)) ^ _key;
    }

    private static float GetValueFromSafe(long safe)
    {
        return (float)BitConverter.Int64BitsToDouble(BitHelper.RotatingLong(safe ^ _key));
    }

    public static SecureFloat Zero { get; private set; }

    public static SecureFloat One { get; private set; }

    public static SecureFloat MinusOne { get; private set; }
}
