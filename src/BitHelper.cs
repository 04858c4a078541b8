/// <summary>
/// Utility class which contains some bitwise operations
/// </summary>
public static class BitHelper
{
    /// <summary>
    /// Rotates long: 0x0000000000000001 -> 0x0000000100000000
    /// </summary>
    public static long RotatingLong(long l)
    {
        // The mask drops the sign bits that the arithmetic shift copies in. Swapping halves twice
        // gives the input back, which the masked number types rely on.
        return ((l >> 32) & 0xFFFFFFFF) | (l << 32);
    }

    /// <summary>
    /// Rotates int: 0x00000001 -> 0x00010000
    /// </summary>
    public static int RotatingInt(int i)
    {
        return ((i >> 16) & 0xFFFF) | (i << 16);
    }
}
