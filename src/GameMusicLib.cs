/*
 * Serializable per-level relative volumes for music and ambient sound.
 */
using UnityEngine;

[System.Serializable]
public class GameMusicLib {  
    public string levelKey;
    public float relativeVolumeMusic = 1.0f;
    public float relativeVolumeAmbient = 0.5f;  
}
