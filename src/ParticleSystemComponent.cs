/*
 * Keeps a name-keyed registry of the owner's ParticleSystems, filled when the component is added.
 * It lets callers play, stop, pause or clear effects singly or all at once. Game state changes
 * pause effects on Win and Pause and resume them on Lose and Resume, unless pause updates are
 * enabled. MaxTime tracks the longest registered duration. UIFXObject is serializable data that
 * describes one UI effect prefab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.utils;
using com.fenbenix.td.core;
using UnityEngine;

public class ParticleSystemComponent : GameEntityComponent {
	Dictionary<string, ParticleSystem> _emitters;
	private float _maxTime;
	

	public ParticleSystemComponent() {
		_emitters = new Dictionary<string, ParticleSystem>();
	}

	public float MaxTime {
		get { return _maxTime; }
	}

	protected override void onAdd() {
		base.onAdd();
		if(Owner.info.particleSystems != null && Owner.info.particleSystems.Length > 0) {
			AddParticleSystems(Owner.info.particleSystems);
		}
	}

	/// <summary>
	/// Inactive owners ignore state changes.
	/// </summary>
	public override void GameStateHasChangedDelegate(object state, EventArgs e) {
		if(Owner != null && null != Owner.info.gameObject && !Owner.info.gameObject.activeSelf)
			return;

        // Win and Pause freeze effects; Lose and Resume resume them.
        if ((GameStates)state == GameStates.Win || (GameStates)state == GameStates.Pause) {
		    if(!updateOnPauseState)
		    	PauseAll();
		} else if((GameStates)state == GameStates.Lose || (GameStates)state == GameStates.Resume) {
		    if(!updateOnPauseState && Owner != null && Owner.isActive && Owner.info.gameObject.activeSelf)
		    	ResumeAll();
		}
	}

	public int Count {
		get { return _emitters.Count; }
	}

	public void AddParticleSystems(ParticleSystem[] systems) {
		foreach(ParticleSystem system in systems) {
			AddEmitter(system, system.name);
		}
	}

	/// <summary>
	/// On a duplicate name, the first emitter is kept and a warning is logged. MaxTime only grows
	/// and is not lowered by RemoveEmitter.
	/// </summary>
	public void AddEmitter(ParticleSystem emitter, string name) {
		if(!_emitters.ContainsKey(name)) {
			_emitters.Add(name, emitter);
			if(_maxTime < emitter.duration) {
				_maxTime = emitter.duration;
			}
		} else {
			Logger.LogWarning("WARNING: Emitter with name " + name + " is already in the list on object " + Owner.info.transform.name);
		}
	}

	public ParticleSystem GetEmitter(string name) {
		if(_emitters.ContainsKey(name)) {
			return _emitters[name];
		} else {
			Logger.LogWarning("WARNING: No emitter with name " + name + "  in the list object " + Owner.info.transform.name);
		}
		return null;
	}

	public void RemoveEmitter(string name) {
		if(_emitters.ContainsKey(name)) {
			_emitters.Remove(name);
		}
	}

	public ParticleSystem Emit(string name) {
		if(_emitters.ContainsKey(name)) {
			_emitters[name].Play();
			return _emitters[name];
		}
		return null;
	}

	public void Stop(string name) {
		if(_emitters.ContainsKey(name)) {
			_emitters[name].Stop();
		}
	}

	/// <summary>
	/// Other emitters are matched by the ParticleSystem's own name, not the key. The two agree only
	/// when the emitter was registered under its name, as AddParticleSystems does.
	/// </summary>
	public ParticleSystem EmitAndStopOthers(string name) {
		ParticleSystem playingEmitter = Emit(name);
		if(_emitters.Count > 0) {
			foreach(ParticleSystem emitter in _emitters.Values) {
				if(emitter.name != name) {
					emitter.Stop();
				}
			}
		}
		return playingEmitter;
	}

	/// <summary>
	/// Only playing systems are paused, with their children included.
	/// </summary>
	public void PauseAll() {
		if(_emitters.Count > 0) {
			foreach(ParticleSystem emitter in _emitters.Values) {
				if(emitter.isPlaying) {
					emitter.Pause(true);
				}
			}
		}
	}

	/// <summary>
	/// Only systems that still have live particles are resumed.
	/// </summary>
	public void ResumeAll() {
		if(_emitters.Count > 0) {
			foreach(ParticleSystem emitter in _emitters.Values) {
				if(emitter.IsAlive()) {
                    emitter.Play(true);
				}
			}
		}
	}

	/// <summary>
	/// A coroutine that plays for the given seconds and then stops. An unknown name just waits one
	/// frame.
	/// </summary>
	public IEnumerator EmitWithDuration(string name, float duration) {
		if(_emitters.ContainsKey(name)) {
			_emitters[name].Play();
			yield return new WaitForSeconds(duration);
			_emitters[name].Stop();
		} else {
			yield return null;
		}

	}

	public void EmitAndKillOthers(string name) {
		Emit(name);
		if(_emitters.Count > 0) {
			foreach(ParticleSystem emitter in _emitters.Values) {
				if(emitter.name != name) {
					emitter.Clear();
				}
			}
		}
	}

	public void EmitAll() {
		if(_emitters.Count > 0) {
			foreach(ParticleSystem emitter in _emitters.Values) {
				emitter.Play();
			}
		}
	}

	public void StopAll() {
		if(_emitters.Count > 0) {
			foreach(ParticleSystem emitter in _emitters.Values) {
				emitter.Stop();
			}
		}
	}

	/// <summary>
	/// Stops and clears every emitter except the named one, without playing it.
	/// </summary>
	public void Kill(string name) {
		if(_emitters.Count > 0) {
			foreach(ParticleSystem emitter in _emitters.Values) {
				if(emitter.name != name) {
					emitter.Stop(true);
					emitter.Clear(true);
				}
			}
		}
	}

	public void KillAll() {
		if(_emitters.Count > 0) {
			foreach(ParticleSystem emitter in _emitters.Values) {
				emitter.Stop(true);
				emitter.Clear(true);
			}
		}
	}

	public bool IsPlaying {
		get {
			if(_emitters.Count > 0) {
				foreach(ParticleSystem emitter in _emitters.Values) {
					if(emitter.isPlaying) {
						return true;
					}
				}
			}
			return false;
		}
	}

	public bool IsLoop {
		get {
			if(_emitters.Count > 0) {
				foreach(ParticleSystem emitter in _emitters.Values) {
					if(emitter.loop) {
						return true;
					}
				}
			}
			return false;
		}
	}

}

/// <summary>
/// Inspector data for a UI effect prefab and how it is placed; the pivot defaults to center.
/// </summary>
[Serializable]
public class UIFXObject
{
    public GameObject fxPrefab;
    public string fxName;
    public bool onTop;
    public bool aboveObject;
    
    public UIWidget.Pivot pivot = UIWidget.Pivot.Center;
}
