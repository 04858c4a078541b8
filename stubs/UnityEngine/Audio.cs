// Stand-in for the Unity engine: AudioSource, AudioClip and AudioListener; they keep their state and play nothing.
namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic, Linear, Custom }

	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		[System.NonSerialized] bool playing;
		[System.NonSerialized] float startTime;
		[System.NonSerialized] float pausedAt;

		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		public float dopplerLevel = 1f;
		public float minDistance = 1f;
		public float maxDistance = 500f;
		public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;

		float Elapsed { get { return playing ? (Time.time - startTime) * pitch : pausedAt; } }

		public bool isPlaying
		{
			get { return playing && clip != null && (loop || Elapsed <= clip.length); }
		}

		public float time
		{
			get
			{
				float t = Elapsed;
				if (clip == null || clip.length <= 0f) return 0f;
				return loop ? t % clip.length : Mathf.Min(t, clip.length);
			}
			set
			{
				pausedAt = value;
				startTime = Time.time - (pitch != 0f ? value / pitch : 0f);
			}
		}

		public void Play()
		{
			playing = true;
			startTime = Time.time;
		}
		public void Pause()
		{
			if (!playing) return;
			pausedAt = Elapsed;
			playing = false;
		}
		/// <summary>
		/// Both overloads have empty bodies, so nothing is played or tracked, unlike Unity, which
		/// plays the clip once, scaled by volumeScale.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void PlayOneShot(AudioClip clip, float volumeScale) { }
		public void Stop()
		{
			playing = false;
			pausedAt = 0f;
		}
	}

	public class AudioListener : Behaviour { }
}
