// Stand-in for the Unity engine: AssetBundle (holds no assets here).
using System;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		public bool Contains(string name) { return false; }
		public Object LoadAsset(string name) { return null; }
		public Object LoadAsset(string name, Type type) { return null; }
		public Object[] LoadAllAssets() { return new Object[0]; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}
}
