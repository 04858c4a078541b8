/*
 * Platforms a player can log in through, and the formats in which data can be encoded.
 */
using System;

using Object = System.Object;

namespace com.fenbenix.td.transaction
{
	public enum LoginTypes
	{
		Editor,
		Steam,
		Facebook,
		PrimeWorld,
		iOS,
		Android,
		WebPlayerStandalone,
		Kongregate
	}

	public enum FormatTypes
	{
		Json,
		Xml,
		Object
	}
} //namespace com.fenbenix.td.transaction
