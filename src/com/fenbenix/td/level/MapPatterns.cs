/*
 * Map pattern bit flags, in which Health and Prime each join their two single bits.
 */
using System;


namespace com.fenbenix.td.level
{
	[Flags]
	public enum MapPatterns
	{
		Health1	 = 0x1,
		Health2	 = 0x2,
		/// <summary>
		/// Equals 0x3, so it tests true if either Health bit is set.
		/// </summary>
		Health	 = Health1 | Health2,
		Prime1	 = 0x4,
		Prime2	 = 0x8,
		Prime	 = Prime1 | Prime2,
		SurvivalHealth = 0x10,
		SurvivalPrime   = 0x20
	}
}
