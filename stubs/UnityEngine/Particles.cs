// Stand-in for the Unity engine: ParticleSystem and the legacy ParticleEmitter; clock-driven state, nothing is emitted.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		[System.NonSerialized] bool playing;
		[System.NonSerialized] bool paused;
		[System.NonSerialized] float startTime;

		public bool loop = true;
		public float duration = 5f;
		public float startDelay;
		public Color startColor = Color.white;

		public bool isPlaying { get { return playing && !paused && (loop || Time.time - startTime < startDelay + duration); } }

		ParticleSystem[] Systems(bool withChildren) { return withChildren && go != null ? go.GetComponentsInChildren<ParticleSystem>() : new[] { this }; }

		public void Play() { Play(true); }
		public void Play(bool withChildren)
		{
			foreach (ParticleSystem p in Systems(withChildren))
			{
				if (!p.paused || !p.playing) p.startTime = Time.time;
				p.playing = true;
				p.paused = false;
			}
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) { p.playing = false; p.paused = false; } }
		public void Pause() { Pause(true); }
		public void Pause(bool withChildren) { foreach (ParticleSystem p in Systems(withChildren)) if (p.playing) p.paused = true; }
		/// <summary>
		/// Does nothing here, since nothing is emitted; Unity's Clear removes the live particles.
		/// </summary>
		public void Clear() { }
		public void Clear(bool withChildren) { }
		public bool IsAlive() { return IsAlive(true); }
		public bool IsAlive(bool withChildren)
		{
			foreach (ParticleSystem p in Systems(withChildren))
				if (p.isPlaying || p.paused) return true;
			return false;
		}
	}

	public class ParticleEmitter : Component
	{
		public bool enabled = true;
		public bool emit = true;
		public float maxEnergy = 3f;
		/// <summary>
		/// Always 0 in this stub; Unity reports the number of live particles.
		/// </summary>
		public int particleCount { get { return 0; } }

		public void ClearParticles() { }
	}
}
