using UnityEngine;
using com.fenbenix.td.core;

public class Launcher : MonoBehaviour
{
   /// <summary>
   /// The bundle settings are inspector-set fields; this class defines no loading logic.
   /// </summary>
   public bool useAssetBundles; // Toggle for asset bundling loading
   public bool cacheAssetBundles; // Toggle for testing cached or uncached bundling
   public bool localAssetBundles;
   public bool debugMode;
   public string assetBundleURL = "AssetBundles/"; // Folder containing all the bundles to load

   protected AsyncOperation _asyncLoader;
   private int loadedCounter;

   private int _bundleVersion;

   public Launcher()
   {
   }
}
