/*
 * Keeps this GameObject alive across scene loads, but only on TV platforms.
 */
using UnityEngine;

public class SafeZoneClearCamera : MonoBehaviour
{
	public void Awake()
	{
		if (Platforms.IsTv())
			DontDestroyOnLoad(gameObject);
	}
}
