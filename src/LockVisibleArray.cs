/*
 * Serializable pair of a key and an item name, with no logic.
 */
using System;
using com.fenbenix.td.core;

[Serializable]
public class LockVisibleArray
{
	public string key;
	public string itemName;
}
