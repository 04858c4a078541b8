/*
 * Debug overlay and memory readout for a running game. Awake finds four UI objects by name,
 * registers the exact types to count and builds a bold green label style. When memoryInfo is set,
 * LateUpdate refreshes the memory labels every 60 frames. When objectsCountList is set, it counts
 * loaded objects of the registered types every 120 frames. OnGUI lists the size of each object
 * pool whose owner exists, and each level load unloads unused assets and requests memory info
 * again.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.InteropServices;
using com.fenbenix.td.utils.system;

public class MemoryManager : BaseMediator
{
    [DllImport("__Internal")]
	private static extern long mono_gc_get_used_size();

	[DllImport("__Internal")]
	private static extern long mono_gc_get_heap_size();
	
	/// <summary>
	/// Each UI reference stays null if its named object is not in the scene, and every later use
	/// checks for null first.
	/// </summary>
	private UILabel _memoryLabel;
	private UILabel _heapMemoryUsedLabel;
	private UILabel _heapMemoryTotalLabel;
	private UITextList _objectsCountList;

	public bool memoryInfo = false;
	private GUIStyle _labelsStyle;
	public bool objectsCountList = false;
	
	/// <summary>
	/// Matching uses the exact runtime type, so subclasses are not folded into a base entry: a
	/// SphereCollider counts under SphereCollider, never under Collider.
	/// </summary>
	List<System.Type> _types = new List<System.Type>();

	public override void Awake()
	{
		// Outside play mode Awake returns early, so the labels, the type list and the style stay
		// unset.
		if (!Application.isPlaying)
		{
			return;
		}
		
		var go = GameObject.Find("FreeMemory");
		if (null != go)
		{
			_memoryLabel = go.GetComponent<UILabel>();
		}
		
		go = GameObject.Find("HeapMemoryUsed");
		if (null != go)
		{
			_heapMemoryUsedLabel = go.GetComponent<UILabel>();
		}

		go = GameObject.Find("HeapMemoryTotal");
		if (null != go)
		{
			_heapMemoryTotalLabel = go.GetComponent<UILabel>();
		}

		go = GameObject.Find("ObjectsCount");
		if (null != go)
		{
			_objectsCountList = go.GetComponent<UITextList>();
		}

		_types.Add(typeof(GameEntity));
		_types.Add(typeof(ModifierComponent));
		_types.Add(typeof(AbilityComponent));
		_types.Add(typeof(Affect));
		_types.Add(typeof(OneHitBulletEntity));
		_types.Add(typeof(Collider));
		_types.Add(typeof(SphereCollider));
		_types.Add(typeof(BoxCollider));
		_types.Add(typeof(CapsuleCollider));
		_types.Add(typeof(Texture2D));

		_labelsStyle = new GUIStyle();
		_labelsStyle.fontStyle = FontStyle.Bold;
		_labelsStyle.normal.textColor = Color.green;
	}

	public override void LateUpdate()
	{
		base.LateUpdate();
		// At frame 120, 120 % 60 is 0, so the labels update; at frame 121 they do not.
		if (memoryInfo && 0 == Time.frameCount % 60)
		{
			if (Application.platform == RuntimePlatform.Android && null != _memoryLabel)
			{
				// Only Android shows this value, which is read from SysUtilsProxy's system info.
				_memoryLabel.text = SysUtilsProxy.Instance.sysInfo.memUsed + " M";
			}

			if (null != _heapMemoryUsedLabel)
			{
				// Dividing by 1048576 converts bytes to megabytes, and integer division drops the
				// remainder: 3,000,000 bytes shows as 2 M.
				_heapMemoryUsedLabel.text = "Use: " + (Profiler.GetMonoUsedSize() / 1048576).ToString("0") + " M" + "/ " + (Profiler.GetMonoHeapSize() / 1048576).ToString("0") + " M";
			}

			if (null != _heapMemoryTotalLabel)
			{
				_heapMemoryTotalLabel.text = "Tot: " + (Profiler.GetTotalAllocatedMemory() / 1048576).ToString("0") + " M";
			}
		}

		// Counting scans every loaded object, so it runs half as often as the memory refresh.
		if (objectsCountList && 0 == Time.frameCount % (2 * 60))
		{
			CalculateObjectsCount();
		}
	}
	
	/// <summary>
	/// A pool's line is drawn only when its owning manager exists and the pool is non-null, so a
	/// missing manager just leaves that line out.
	/// </summary>
	void OnGUI()
	{
		GUILayout.Height(100);

		if(MapManager.Exists)
		{
			if (null != MapManager.Instance.TowerPool)
			{
				GUILayout.Label("Towers: " + MapManager.Instance.TowerPool.AllObjects.Length, _labelsStyle);
			}
			
			if (null != MapManager.Instance.MagicPool)
			{
				GUILayout.Label("Magic: " + MapManager.Instance.MagicPool.AllObjects.Length, _labelsStyle);
			}
		}
		
		if (null != BulletShooter.BulletsPool)
		{
			GUILayout.Label("Bullet: " + BulletShooter.BulletsPool.AllObjects.Length, _labelsStyle);
		}
		
		if (null != BaseMagicBulletShooter.BulletsMagicPool)
		{
			GUILayout.Label("Bullet: " + BaseMagicBulletShooter.BulletsMagicPool.AllObjects.Length, _labelsStyle);
		}

		if (WavesManager.Exists)
		{
			if (null != WavesManager.Instance.EnemyPool)
			{
				GUILayout.Label("Creeps: " + WavesManager.Instance.EnemyPool.AllObjects.Length, _labelsStyle);
			}

			if (null != WavesManager.Instance.HintsPool)
			{
				GUILayout.Label("Hints: " + WavesManager.Instance.HintsPool.AllObjects.Length, _labelsStyle);
			}
		}

		if (NotificationManager.Exists && NotificationManager.Instance.notificationsPool != null)
		{
			GUILayout.Label("Notifications: " + NotificationManager.Instance.notificationsPool.AllObjects.Length, _labelsStyle);
		}

		if (GameManager.Exists)
		{
			if (null != GameManager.Instance.AffectsPool)
			{
				GUILayout.Label("Affects: " + GameManager.Instance.AffectsPool.AllObjects.Length, _labelsStyle);
			}
			
			if (null != GameManager.Instance.AbilityPool)
			{
				GUILayout.Label("Abilities: " + GameManager.Instance.AbilityPool.AllObjects.Length, _labelsStyle);
			}
		}

		if (AudioManager.Exists && null != AudioManager.Instance.SoundGOPool)
		{
			GUILayout.Label("Sounds: " + AudioManager.Instance.SoundGOPool.AllObjects.Length, _labelsStyle);
		}

		if (null != Library.Instance)
		{
			if (null != Library.Instance.UIFXPool)
			{
				GUILayout.Label("UIFXs: " + Library.Instance.UIFXPool.AllObjects.Length, _labelsStyle);
			}	
			
			if (null != Library.Instance.SessionFXPool)
			{
				GUILayout.Label("SessionFXs: " + Library.Instance.SessionFXPool.AllObjects.Length, _labelsStyle);
			}
		}
	}

	void OnLevelWasLoaded(int level)
	{
		if (null != _memoryLabel)
		{
			// Clears the old scene's figure until the next refresh.
			_memoryLabel.text = string.Empty;
		}
		
		// Lets the engine release assets that nothing references after the scene change.
		Resources.UnloadUnusedAssets();
		
		SysUtilsProxy.GetMemoryInfo();
	}

	public void CleanUp()
	{
    }

	void CalculateObjectsCount()
	{
		// Asks the engine for every loaded object, whatever its type, and keeps only the
		// registered ones below.
		Object[] gameObjects = FindObjectsOfType(typeof(Object));
		Dictionary<string, int> result = new Dictionary<string, int>();
		foreach (Object go in gameObjects)
		{
			string goName = go.GetType().ToString();
			if (_types.Contains(go.GetType()))
			{
				// The first match of a type name stores 1, and each later match adds one.
				if (result.ContainsKey(goName))
				{
					result[goName]++;
				}
				else
				{
					result[goName] = 1;
				}
			}
		}

		List<KeyValuePair<string, int>> lst = new List<KeyValuePair<string, int>>(result);
		// Sorts by count, highest first: (A,3),(B,5) becomes (B,5),(A,3).
		lst.Sort((firstPair, nextPair) => nextPair.Value.CompareTo(firstPair.Value));
		
		if (null != _objectsCountList)
		{
			_objectsCountList.Clear();
		}
	}
}
