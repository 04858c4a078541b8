/*
 * Waits delay seconds after the component starts, then asks the shared AudioManager to play the
 * event named by EventKey at relativeVolume.
 */
using System.Collections;
using UnityEngine;

public class AudioLibraryStarter : MonoBehaviour
{
	public string EventKey;
	public float delay;
    public float relativeVolume = 1.0f;
	
	// Use this for initialization
	void Start ()
	{
		StartCoroutine("TimerDelayStart");
	}
	
	IEnumerator TimerDelayStart()
	{
		yield return new WaitForSeconds(delay);
		AudioManager.Instance.PlayEvent(new GameEntitySFXSL(EventKey, false, 0, relativeVolume), null);
	}
}
