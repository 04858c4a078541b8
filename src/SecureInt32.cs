/*
 * Stores an int with its 16-bit halves swapped and XORed with a clock-derived key. Swapping the
 * halves is its own inverse, so decoding XORs first and then swaps; for example, 1 swaps to
 * 0x00010000 before the XOR.
 */
using System;

/// <summary>
/// Secure integer value (xor with date-based key, key is different for same values)
/// </summary>
[Serializable]
public struct SecureInt32
{
    private int _safe;
    private static readonly int _key = (int)DateTime.Now.ToBinary ();

    /// <summary>
    /// Static field initializers run before this body, so Zero, One and MinusOne are encoded with
    /// _key already set.
    /// </summary>
    static SecureInt32()
    {
        Zero = new SecureInt32(0);
        One = new SecureInt32(1);
        MinusOne = new SecureInt32(-1);
    }

    public SecureInt32(int value)
    {
        _safe = GetSafeFromValue(value);
    }

    public int Value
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

    private static int GetSafeFromValue(int value)
    {
        return BitHelper.RotatingInt(value) ^ _key;
    }

    private static int GetValueFromSafe(int safe)
    {
        return BitHelper.RotatingInt(safe ^ _key);
    }

    public static SecureInt32 Zero { get; private set; }

    public static SecureInt32 One { get; private set; }

    public static SecureInt32 MinusOne { get; private set; }
}
