/*
 * Serializable records that pair names with prefabs or audio clips, plus LocalLibrarySounds, which
 * groups voice clips by language for Library.SoundsByLocal.
 */
using UnityEngine;
using System.Collections.Generic;

using System;


using com.fenbenix.td.core;

[System.Serializable]
public class LibraryObject
{
   public string name;
   public GameObject prefab;
}

[System.Serializable]
public class LibrarySound
{
   public string name;
   public AudioClip source;

   public float relativeVolume = 1.0f;
   public bool timeScale = false;
   public int sessionLimit;
}

[System.Serializable]
public class LocalLibrarySounds
{
   public string lang;
   public LibrarySound[] voiceNTowerIdle;
   public LibrarySound[] voiceNTowerCombat;

   private Dictionary<string, LibrarySound[]> _dict;
   /// <summary>
   /// Built on first read, mapping two fixed keys to the arrays held at that moment; reassigning
   /// either array field afterwards is not reflected.
   /// </summary>
   public Dictionary<string, LibrarySound[]> Dict
   {
      get
      {
         if (_dict == null)
         {
            _dict = new Dictionary<string, LibrarySound[]>();
            _dict.Add("n_tower_combat", voiceNTowerCombat);
            _dict.Add("n_tower_idle", voiceNTowerIdle);
         }

         return _dict;
      }
   }
}
