/*
 * Registry of legacy ParticleEmitters keyed by a caller-given name, with helpers to start, stop or
 * clear one emitter, all of them, or all but one. Start and stop only toggle emit, so live
 * particles finish on their own, while the kill methods also call ClearParticles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace com.fenbenix.td.utils.render
{
	public class ParticlesController
	{
		private Hashtable _emitters;
		private float _maxTime;
		
		public ParticlesController()
		{
			_emitters = new Hashtable();
		}
		
		public float MaxTime
		{
			get
			{
				return _maxTime;
			}
		}
		
		public void AddEmitter(ParticleEmitter emitter, string name)
		{
			if (!_emitters.ContainsKey(name))
			{
				_emitters.Add (name, emitter);
				// MaxTime tracks the largest maxEnergy ever added: adding 1.5 and then 3 gives 3.
				// RemoveEmitter does not lower it.
				if (_maxTime < emitter.maxEnergy)
				{
					_maxTime = emitter.maxEnergy;
				}
			}
			else
			{
				// A duplicate name keeps the first emitter and only logs a warning.
				Logger.LogWarning ("WARNING: Emitter with name " + name + " is already in the list");
			}
		}
		
		public ParticleEmitter GetEmitter(string name)
		{
			if (_emitters.ContainsKey(name))
			{
				return (ParticleEmitter)_emitters[name];
			}
			return null;
		}
		
		public void RemoveEmitter(string name)
		{
			if (_emitters.ContainsKey(name))
			{
				_emitters.Remove(name);
			}
		}
		
		public void Emit(string name)
		{
			if (_emitters.ContainsKey(name))
			{
				((ParticleEmitter)_emitters[name]).emit = true;
			}
		}
		
		public void Stop(string name)
		{
			if (_emitters.ContainsKey(name))
			{
				((ParticleEmitter)_emitters[name]).emit = false;
			}
		}
		
		public void EmitAndStopOthers(string name)
		{
			Emit (name);
			
			if (_emitters.Count > 0)
			{
				foreach (ParticleEmitter val in _emitters.Values)
				{
					// These loops compare the emitter's object name, not the registration key, so
					// the "others" methods and Kill match only when the two are the same.
					if (val.name != name)
					{
						val.emit = false;
					}
				}
			}
		}
		
		/// <summary>
		/// Runs only when started as a coroutine by a MonoBehaviour. It turns emission on, waits
		/// duration seconds, then turns it off; for an unknown name it just yields one frame.
		/// </summary>
		public IEnumerator EmitWithDuration(string name, float duration)
		{
			if (_emitters.ContainsKey(name))
			{
				((ParticleEmitter)_emitters[name]).emit = true;
				yield return new WaitForSeconds(duration);
				((ParticleEmitter)_emitters[name]).emit = false;
			}
			else
			{
				yield return null;
			}
		}
		
		public void EmitAndKillOthers(string name)
		{
			Emit (name);
			
			if (_emitters.Count > 0)
			{
				foreach (ParticleEmitter val in _emitters.Values)
				{
					if (val.name != name)
					{
						val.ClearParticles();
					}
				}
			}
		}
		
		public void EmitAll()
		{
			if (_emitters.Count > 0)
			{
				foreach (ParticleEmitter val in _emitters.Values)
				{
					val.emit = true;
				}
			}
		}
		
		public void StopAll()
		{
			if (_emitters.Count > 0)
			{
				foreach (ParticleEmitter val in _emitters.Values)
				{
					val.emit = false;
				}
			}
		}
		
		public void Kill(string name)
		{
			if (_emitters.Count > 0)
			{
				foreach (ParticleEmitter val in _emitters.Values)
				{
					if (val.name == name)
					{
						val.emit = false;
						val.ClearParticles();
					}
				}
			}
		}
		
		public void KillAll()
		{
			if (_emitters.Count > 0)
			{
				foreach (ParticleEmitter val in _emitters.Values)
				{
					val.emit = false;
					val.ClearParticles();
				}
			}
		}
		
		public int Count
		{
			get
			{
				return _emitters.Count;
			}
		}
	}
}
