/*
 * Caches prefabs and audio clips that AssetBundleManager loads by path, and keeps two pools of
 * reusable effect instances, one for UI effects and one for in-session effects. Each Get*ByName
 * method looks in its dictionary first and loads from a fixed folder path only on a miss, storing
 * successful loads so later calls skip the bundle. Both pools build new instances through
 * CreateFX, which instantiates a prefab found by GetFXByName and stamps the instance with its name
 * so the pools' name searches can match it. Awake must run before any lookup, since it sets the
 * singleton reference and creates every cache and both pools.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;
using UnityEngine;

/// <summary>
/// Reached through the static Instance, which points at the most recently awakened object and is
/// cleared on destroy.
/// </summary>
public class Library : BaseMediator
{
	/// <summary>
	/// Returned by GetMapObjectByName for the editor tile name in place of a bundle load.
	/// </summary>
	public GameObject tileEditorPrefab = null;
	/// <summary>
	/// Per-language voice sets that SoundsByLocal searches.
	/// </summary>
	public LocalLibrarySounds[] voices = null;
	
	protected ReusableObjectPool<GameObjectReusable> _uiFXPool = null;
	public ReusableObjectPool<GameObjectReusable> UIFXPool { get { return _uiFXPool; } }

	protected ReusableObjectPool<GameEntity> _sessionFXPool = null;
	public ReusableObjectPool<GameEntity> SessionFXPool { get { return _sessionFXPool; } }

	/// <summary>
	/// Last set returned by SoundsByLocal, reused while the requested locale stays the same.
	/// </summary>
	private LocalLibrarySounds _lastSounds;
	/// <summary>
	/// Maps lang through AudioManager.GetVoiceLocale, then scans voices only when nothing is cached
	/// or the cached lang differs. The cached check compares exactly, while the scan ignores case,
	/// so a case-only difference causes a rescan. If no entry matches, the previously cached set is
	/// returned unchanged, or null if nothing was cached yet.
	/// </summary>
	public LocalLibrarySounds SoundsByLocal(string lang)
	{
		lang = AudioManager.GetVoiceLocale(lang);

		if (_lastSounds == null || _lastSounds.lang != lang)
		{
			foreach (LocalLibrarySounds sounds in voices)
			{
				if (String.Equals(sounds.lang, lang, StringComparison.InvariantCultureIgnoreCase))
				{
					_lastSounds = sounds;
					break;
				}
			}
		}
		
		return _lastSounds;
	}

	/// <summary>
	/// Created in Awake and emptied by CleanResources; the private setters keep outside code from
	/// replacing the dictionaries.
	/// </summary>
	[HideInInspector]
	public Dictionary<string, GameObject> towerPrefabs { get; private set; }
	[HideInInspector]
	public Dictionary<string, GameObject> bulletPrefabs { get; private set; }
	[HideInInspector]
	public Dictionary<string, GameObject> creepPrefabs { get; private set; }
	[HideInInspector]
	public Dictionary<string, GameObject> fxPrefabs { get; private set; }
	[HideInInspector]
	public Dictionary<string, AudioClip> sfxPrefabs { get; private set; }
	[HideInInspector]
	public Dictionary<string, GameObject> enchantPrefabs { get; private set; }
	[HideInInspector]
	public Dictionary<string, GameObject> magicPrefabs { get; private set; }
	[HideInInspector]
	public Dictionary<string, GameObject> notificationPrefabs { get; private set; }
	[HideInInspector]
	public Dictionary<string, GameObject> othersPrefabs  { get; private set; }
	[HideInInspector]
	public Dictionary<string, GameObject> mapObjectsPrefabs { get; private set; }
	[HideInInspector]
	public List<GameObject> obstaclesPrefabs { get; private set; }
	[HideInInspector]
	public Dictionary<string, GameObject> cutscenePrefabs { get; private set; }
	[HideInInspector]
	public Dictionary<string, AudioClip> voicesSet { get; private set; }

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so Exists turns false once this object is destroyed.
	/// </summary>
	public static Library Instance { get; private set; }
	public static bool Exists { get { return null != Instance; } }

	/// <summary>
	/// Empties every prefab and clip cache so the next Get* call loads from AssetBundleManager
	/// again; the effect pools and their instances are left alone.
	/// </summary>
	public void CleanResources()
	{
		towerPrefabs.Clear();
		bulletPrefabs.Clear();
		creepPrefabs.Clear();
		fxPrefabs.Clear();
		sfxPrefabs.Clear();
		notificationPrefabs.Clear();
		enchantPrefabs.Clear();
		magicPrefabs.Clear();
		othersPrefabs.Clear();
		mapObjectsPrefabs.Clear();
		obstaclesPrefabs.Clear();
		cutscenePrefabs.Clear();
		voicesSet.Clear();
	}

	public void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// Instance is assigned before base.Awake, so Exists already reports true while the base runs.
	/// The UI pool's creator returns null for a null argument and otherwise hands the argument to
	/// CreateFX. CleanSessionFXPool then builds the session pool and has nothing to destroy on this
	/// first call.
	/// </summary>
	public override void Awake()
	{
		Instance = this;
		base.Awake();

		towerPrefabs = new Dictionary<string, GameObject>();
		bulletPrefabs = new Dictionary<string, GameObject>();
		creepPrefabs = new Dictionary<string, GameObject>();
		fxPrefabs = new Dictionary<string, GameObject>();
		sfxPrefabs = new Dictionary<string, AudioClip>();
		notificationPrefabs = new Dictionary<string, GameObject>();
		enchantPrefabs = new Dictionary<string, GameObject>();
		magicPrefabs = new Dictionary<string, GameObject>();
		othersPrefabs = new Dictionary<string, GameObject>();
		mapObjectsPrefabs = new Dictionary<string, GameObject>();
		obstaclesPrefabs = new List<GameObject>();
		cutscenePrefabs = new Dictionary<string, GameObject>();
		voicesSet = new Dictionary<string, AudioClip>();
		
		_uiFXPool = new ReusableObjectPool<GameObjectReusable>(
					new DefaultCreator<GameObjectReusable>(
					delegate(object arg)
					{
						if(arg == null)
							return null;
						
						// _uiFXPool is read when the delegate runs, not when it is created, so the
						// call sees whichever pool is current.
						return CreateFX<GameObjectReusable>(arg, _uiFXPool.Size);
					}));

		CleanSessionFXPool();
	}

	/// <summary>
	/// Matches the bare name or the name plus "(Clone)", the suffix Unity adds to instantiated
	/// objects; instances that CreateFX builds from a string are renamed to the bare name.
	/// </summary>
	public GameObjectReusable GetUIFXObjectByName(string name)
	{
		GameObjectReusable free = _uiFXPool.GetFreeObject(fx => StringUtils.EqualsIgnoreCase(fx.ObjectName, name) || StringUtils.EqualsIgnoreCase(fx.ObjectName, name + "(Clone)"), name);
		return free;
	}

	/// <summary>
	/// Tries the name lookup first; only on a miss does it query again, passing the prefab itself,
	/// which CreateFX handles in its GameObject branch.
	/// </summary>
	public GameObjectReusable GetUIFXObjectByPrefab(GameObject prefab)
	{
		GameObjectReusable free = GetUIFXObjectByName(prefab.name);
		if(null == free)
		{
			free = _uiFXPool.GetFreeObject(fx => StringUtils.EqualsIgnoreCase(fx.ObjectName, prefab.name), prefab);
		}
		return free;
	}

	/// <summary>
	/// A string argument is instantiated under that name, and the name is written to
	/// GameEntity.ReusableName or, failing that, to GameObjectReusable.ObjectName, the fields the
	/// pool searches match on. A GameObject argument is looked up by its name and instantiated
	/// without renaming. Any other type, a null or empty string, or a name with no prefab gives
	/// null. The index argument is not read.
	/// </summary>
	protected T CreateFX<T>(object name, int index) where T : Component
	{
		if (name is string)
		{
			string cleanName = (string)name;
			if (!string.IsNullOrEmpty(cleanName))
			{
				GameObject prefab = GetFXByName(cleanName);
				if (null != prefab)
				{
					GameObject go = GameObject.Instantiate(prefab) as GameObject;
					go.transform.name = cleanName;
					// The as-cast yields null when T is not a GameEntity, which sends control to
					// the GameObjectReusable case.
					GameEntity ge = go.GetComponent<T>() as GameEntity;
					if(null != ge)
						ge.ReusableName = cleanName;
					else
					{
						GameObjectReusable gor = go.GetComponent<T>() as GameObjectReusable;
						if(null != gor)
							gor.ObjectName = cleanName;
					}
					return go.GetComponent<T>();
				}
			}
		}
		else if (name is GameObject)
		{
			GameObject prefab = GetFXByName(((GameObject)name).name);
			GameObject go = GameObject.Instantiate(prefab) as GameObject;
			return go.GetComponent<T>();
		}

		return null;
	}

	/// <summary>
	/// Returns null without touching the pool when GameManager.NoFX is set; a found entity is
	/// activated at once.
	/// </summary>
	public GameEntity GetSessionFXObjectByName(string name)
	{
		if(GameManager.NoFX)
			return null;

		GameEntity free = _sessionFXPool.GetFreeObject(fx => StringUtils.EqualsIgnoreCase(fx.ReusableName, name), name);
		if(null != free)
			free.Activate();

		return free;
	}

	/// <summary>
	/// With timer above 0 the entity is returned immediately but DelayedActivate activates it only
	/// later; for example, timer 1.5 activates it after about 1.5 seconds. A timer of 0 or below
	/// activates it at once.
	/// </summary>
	public GameEntity GetSessionFXObjectByName(string name, float timer)
	{
		if(GameManager.NoFX)
			return null;

		GameEntity free = _sessionFXPool.GetFreeObject(fx => StringUtils.EqualsIgnoreCase(fx.ReusableName, name), name);
		if(null != free)
		{
			if(timer > 0)
				StartCoroutine(DelayedActivate(free, timer));
			else
				free.Activate();
		}

		return free;
	}

	/// <summary>
	/// Instantiates a new effect only while the pool holds two or fewer entries with this name:
	/// counts 0, 1 and 2 allow creation, and 3 or more return null. The created entity is returned
	/// without being activated.
	/// </summary>
	public GameEntity PoolSessionFXObjectByName(string name)
	{
		if(_sessionFXPool.Count(fx => StringUtils.EqualsIgnoreCase(fx.ReusableName, name)) <= 2)
		{
			GameEntity ge = CreateFX<GameEntity>(name, _sessionFXPool.Size);
			return ge;
		}

		return null;
	}

	/// <summary>
	/// Counts pooled entries whose ReusableName matches, ignoring case.
	/// </summary>
	public int GetPooledSessionFXObjectCount(string name)
	{
		return _sessionFXPool.Count(fx => StringUtils.EqualsIgnoreCase(fx.ReusableName, name));
	}

	private IEnumerator DelayedActivate(GameEntity fx, float timer)
	{
		yield return new WaitForSeconds(timer);
		fx.Activate();
	}

	/// <summary>
	/// First searches for a session effect named after the prefab plus "(Clone)". On a miss it
	/// queries with a predicate that accepts either the bare or the suffixed name and passes the
	/// prefab as the creation argument.
	/// </summary>
	public GameEntity GetSessionFXObjectByPrefab(GameObject prefab)
	{
		GameEntity free = GetSessionFXObjectByName(prefab.name + "(Clone)");
		if(null == free)
		{
			free = _sessionFXPool.GetFreeObject(fx => StringUtils.EqualsIgnoreCase(fx.ReusableName, prefab.name) || StringUtils.EqualsIgnoreCase(fx.ReusableName, prefab.name + "(Clone)"), prefab);
		}
		if(null != free)
			free.Activate();

		return free;
	}

	/// <summary>
	/// Destroys the game object of every pooled entity, busy or free, before replacing the pool, so
	/// old instances do not outlive it.
	/// </summary>
	public void CleanSessionFXPool()
	{
		if (_sessionFXPool != null)
		{
			foreach(GameEntity fx in _sessionFXPool.AllObjects)
				GameObject.Destroy(fx.info.gameObject);
		}
		_sessionFXPool = new ReusableObjectPool<GameEntity>(
					new DefaultCreator<GameEntity>(
					delegate(object arg)
					{
						if(arg == null)
							return null;
						
						return CreateFX<GameEntity>(arg, _sessionFXPool.Size);
					}));
	}

	/// <summary>
	/// Destroys each pooled UI effect's cachedGameObject, then clears the pool and replaces it with
	/// a new one whose creator works like the one set up in Awake.
	/// </summary>
	public void CleanUIFXPool()
	{
		if (_uiFXPool != null)
		{
			foreach (GameObjectReusable fx in _uiFXPool.AllObjects)
				GameObject.Destroy(fx.cachedGameObject);
		}
		_uiFXPool.Clear();
		_uiFXPool = new ReusableObjectPool<GameObjectReusable>(	new DefaultCreator<GameObjectReusable>(delegate(object arg)
																{
																	if(arg == null) return null;
																	return CreateFX<GameObjectReusable>(arg, _uiFXPool.Size);
																}));
	}

	public void ReleaseSessionFXPool()
	{
		if(_sessionFXPool != null && _sessionFXPool.BusyCount > 0)
		{
			// Stop ONLY the busy effects!
			GameEntity[] copy = _sessionFXPool.BusyObjects.ToArray();
			// Only busy entries are released and free ones stay pooled. The busy set is copied to
			// an array first, so Release can change that set without disturbing the loop.
			foreach(GameEntity fx in copy)
				fx.Release(true);
		}
	}

	/// <summary>
	/// Removes every "2" and every "_real" from the name before the cache lookup, so "archer2_real"
	/// and "archer" share one cache entry and the bundle path Prefabs/Entities/Towers/archer.
	/// </summary>
	public GameObject GetTowerByName(string name)
	{
		name = name.Replace("2", string.Empty);
		name = name.Replace("_real", string.Empty);
		
		GameObject result;
		if (!towerPrefabs.TryGetValue(name, out result))
		{
			// On a cache miss the prefab is loaded from its bundle path; a null result is not
			// cached, so each later call tries the load again.
			result = AssetBundleManager.Instance.Load("Prefabs/Entities/Towers/" + name, typeof(GameObject)) as GameObject;

			Logger.Assert(null == result, "No GameObject found in Prefabs/Entities/Towers/" + name);

			if (null != result)
            {
				towerPrefabs.Add(name, result);
            }
		}
		return result;
	}

	public GameObject GetMagicByName( string name )
	{
		GameObject result;
		if (!magicPrefabs.TryGetValue(name, out result))
		{
            result = AssetBundleManager.Instance.Load("Prefabs/Entities/Magics/" + name, typeof(GameObject)) as GameObject;

            Logger.Assert(null == result, "No GameObject found in Prefabs/Entities/Magics/" + name);
			
			if (null != result)
				magicPrefabs.Add(name, result);
		}
		return result;
    }

    public GameObject GetBulletByName(string name)
    {
		GameObject result;
		if (!bulletPrefabs.TryGetValue(name, out result))
		{
			result = AssetBundleManager.Instance.Load("Prefabs/Entities/Bullets/" + name, typeof(GameObject)) as GameObject;

			Logger.Assert(null == result, "No GameObject found in Prefabs/Entities/Bullets/" + name);

			if (null != result)
				bulletPrefabs.Add(name, result);
		}
        return result;
    }

	public GameObject GetCreepByName(string name)
	{
		GameObject result;
		if (!creepPrefabs.TryGetValue(name, out result))
		{
			result = AssetBundleManager.Instance.Load("Prefabs/Entities/Creeps/" + name, typeof(GameObject)) as GameObject;
			Logger.Assert(null == result, "No GameObject found in Prefabs/Entities/Creeps/" + name);
			if (null != result)
				creepPrefabs.Add(name, result);
		}
		return result;
	}

	/// <summary>
	/// Notifications, map objects and "others" prefabs pass through
	/// AssetBundleManager.FixupReferences before caching; towers, magic, bullets, creeps and FX
	/// prefabs do not.
	/// </summary>
	public GameObject GetNotificationByName(string name)
	{
		GameObject result;
		if (!notificationPrefabs.TryGetValue(name, out result))
		{
			result = AssetBundleManager.Instance.Load("Prefabs/GUI/Notifications/" + name, typeof(GameObject)) as GameObject;

			Logger.Assert(null == result, "No GameObject found in Prefabs/GUI/Notifications/" + name);

			if (null != result)
			{
				AssetBundleManager.Instance.FixupReferences(result);
				notificationPrefabs.Add(name, result);
			}
		}
		return result;
	}

    public GameObject GetMapObjectByName(string name)
    {
		// When mapObjectsPrefabs is null the first condition fails, nothing is loaded and result
		// stays null.
		GameObject result = null;
		// The editor tile name skips the cache and bundle load and always falls to the else
		// branch, which returns tileEditorPrefab.
		if (name != "EditorFieldTilePrefab" && null != mapObjectsPrefabs && !mapObjectsPrefabs.TryGetValue(name, out result))
		{
			result = AssetBundleManager.Instance.Load("Prefabs/Entities/MapObjects/" + name, typeof(GameObject)) as GameObject;

			Logger.Assert(null == result, "No GameObject found in Prefabs/Entities/MapObjects/" + name);

			if (null != result)
			{
				AssetBundleManager.Instance.FixupReferences(result);
				mapObjectsPrefabs.Add(name, result);
			}
		}
		else if (name == "EditorFieldTilePrefab")
		{
			return tileEditorPrefab;
		}
        return result;
    }

    public GameObject GetOthersByName(string name)
    {
		GameObject result;
		if (!othersPrefabs.TryGetValue(name, out result))
		{
			result = AssetBundleManager.Instance.Load("Prefabs/Entities/Others/" + name, typeof(GameObject)) as GameObject;

			Logger.Assert(null == result, "No GameObject found in Prefabs/Entities/Others/" + name);

			if (null != result)
			{
				AssetBundleManager.Instance.FixupReferences(result);
				othersPrefabs.Add(name, result);
			}
		}
        return result;
    }

    /// <summary>
    /// Supplies prefabs to both pools through CreateFX, using the same cache-then-load pattern
    /// under Prefabs/FX/.
    /// </summary>
    public GameObject GetFXByName(string name)
    {
		GameObject result = null;
		if (!fxPrefabs.TryGetValue(name, out result))
		{
			result = AssetBundleManager.Instance.Load("Prefabs/FX/" + name, typeof(GameObject)) as GameObject;

			Logger.Assert(null == result, "No GameObject found in Prefabs/FX/" + name);

			if (null != result)
				fxPrefabs.Add(name, result);
		}
		return result;
    }

	public AudioClip GetSFXByName(string name)
    {
        AudioClip result;
		if (!sfxPrefabs.TryGetValue(name, out result))
		{
			result = AssetBundleManager.Instance.Load("Sounds/SFX/" + name, typeof(AudioClip)) as AudioClip;
            Logger.Assert(null == result, "No GameObject found in Sounds/SFX/" + name);
			if (null != result)
                sfxPrefabs.Add(name, result);
		}
		return result;
    }
	
	/// <summary>
	/// Shares the sfxPrefabs cache with GetSFXByName, keyed by the bare name. With fromCache false
	/// it always loads from Sounds/Voices/ and never stores the clip; with true it loads only on a
	/// miss and caches the result. A missing clip logs a warning instead of asserting.
	/// </summary>
	public AudioClip GetVoiceByName(string name, bool fromCache)
    {
        AudioClip result;
		if (!sfxPrefabs.TryGetValue(name, out result) || !fromCache)
		{
			result = AssetBundleManager.Instance.Load("Sounds/Voices/" + name, typeof(AudioClip)) as AudioClip;
            
			if(null == result)
			{
                Logger.LogWarning("No GameObject found in Sounds/Voices/" + name);
			}

			if (null != result)
			{
				if(fromCache)
					sfxPrefabs.Add(name, result);
			}
		}
		return result;
    }

    /// <summary>
    /// No cache: every call loads Sounds/Music/ plus the name from the bundle again.
    /// </summary>
    public AudioClip GetAudioClipByName(string name)
    {
        AudioClip result = AssetBundleManager.Instance.Load("Sounds/Music/" + name, typeof(AudioClip)) as AudioClip;
        Logger.Assert(null == result, "No GameObject found in Sounds/Music/" + name);
        return result;
    }
}
