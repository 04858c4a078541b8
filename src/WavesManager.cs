/*
 * LoadWaves turns the level's waves, plus any repeats, into indexed WaveStates, and StartWaves
 * either enters stage 0 or schedules every wave on delays. Update advances the clocks only while
 * the game is in Play. It starts due waves, spawns enemies that are due from EnemyPool, and moves
 * to the next timer stage. Kills, arrivals at the finish and deactivations all pass through
 * CountGone, which counts each wave enemy once. CheckWaveKilled then finishes the wave and either
 * ends a survival stage or wins the level. CallNextWave starts the next wave early and pays gold
 * for the time skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.map;
using com.fenbenix.td.level;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.utils.xml;
using StageSL = com.fenbenix.td.entities.enemies.StageSL;

/// <summary>
/// Runs the level's waves. Stages (the waves' timers) run one after another on the play clock;
/// in a battle stage each wave starts waveDelay seconds after the previous one and spawns its
/// enemies (swarmCount at a time) every spawnTimer seconds along its way.
/// </summary>
public class WavesManager : BaseMediator
{
	/// <summary>
	/// Calling a wave early is refused while this many started waves are still unfinished.
	/// </summary>
	private const int MaxRunningWavesForCall = 3;

	private static WavesManager _instance;
	public static bool Exists { get { return _instance != null; } }
	/// <summary>
	/// Never creates an object. When none is cached, it looks for a GameObject named "WavesManager"
	/// and returns null if there is none.
	/// </summary>
	public static WavesManager Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = GameObject.Find("WavesManager");
				if (go != null)
					_instance = go.GetComponent<WavesManager>();
			}
			return _instance;
		}
	}

	public event EventHandler<WaveChangedEventArgs> onWaveChanged;
	public event EventHandler<WaveChangedEventArgs> onWaveKilled;
	public event EventHandler<StageChangedEventArgs> onStageChanged;

	private Waves _waves;
	private LevelSL _levelSL;
	/// <summary>
	/// These start as empty arrays, so Update and the properties work before LoadWaves.
	/// </summary>
	private WaveState[] _allWaves = new WaveState[0];
	private StageSL[] _stages = new StageSL[0];
	private int _stageIndex;
	/// <summary>
	/// A started wave is added to _finished once every enemy it counts is gone.
	/// </summary>
	private readonly HashSet<WaveState> _started = new HashSet<WaveState>();
	private readonly HashSet<WaveState> _finished = new HashSet<WaveState>();
	/// <summary>
	/// Holds wave enemies that have spawned but not yet been counted as gone. CountGone has to
	/// remove an enemy from here to count it, so no enemy is counted twice.
	/// </summary>
	private readonly HashSet<BaseEnemyEntity> _alive = new HashSet<BaseEnemyEntity>();
	/// <summary>
	/// Checkpoints are computed once per way and cached until the next LoadWaves.
	/// </summary>
	private readonly Dictionary<WaySL, Node<MapWaypointEntity>[]> _checkpoints = new Dictionary<WaySL, Node<MapWaypointEntity>[]>();
	/// <summary>
	/// Counts delayed spawns that are still waiting. A non-survival level is not won while this is
	/// above zero.
	/// </summary>
	private int _pendingSpawns;
	/// <summary>
	/// Set when a survival stage's waves are all killed. It stops any wave from starting until
	/// StartNextSurvivalStage.
	/// </summary>
	private bool _stageOver;
	private Transform _enemiesContainer;

	public ReusableObjectPool<BaseEnemyEntity> EnemyPool { get; private set; }
	public ObjectPool<GameEntity> HintsPool { get; private set; }
	public WaveState[] StageWaves { get; private set; }
	public WaveState CurrentWaveState { get; private set; }
	public StageSL CurrentTimerStage { get; private set; }
	public float StageTime { get; private set; }
	public float GlobalPlayTime { get; private set; }
	public bool isActive { get; private set; }
	public float DifficultyCoef { get; private set; }
	public ICollection<string> WaveHpSet { get; private set; }
	public bool PrimeForKillsEnabled { get; set; }
	public bool KillAllInProgress { get; private set; }
	public bool spawningEnemies { get; set; }
	public int CurrentSurvivalStage { get; private set; }
	public int CurrentKilledWaves { get; private set; }

	public int SurvivalStagesCount
	{
		get { return null == _levelSL || null == _levelSL.stages ? 0 : _levelSL.stages.Length; }
	}

	public int FirstWaveIndexInCurrentStage
	{
		// Each stage's wavesCount works as a cumulative end. With counts 5 and 12, stage 0 covers
		// waves 0..4 and stage 1 covers waves 5..11. Past the last stage, the range runs to the
		// last wave.
		get { return CurrentSurvivalStage <= 0 || CurrentSurvivalStage > SurvivalStagesCount ? 0 : _levelSL.stages[CurrentSurvivalStage - 1].wavesCount; }
	}

	public int LastWaveIndexInCurrentStage
	{
		get { return CurrentSurvivalStage < SurvivalStagesCount ? _levelSL.stages[CurrentSurvivalStage].wavesCount - 1 : _allWaves.Length - 1; }
	}

	public WaveState NextWaveState
	{
		get
		{
			// Returns the first wave of the current stage's list that has not started, or null
			// when all have.
			WaveState[] waves = StageWaves ?? _allWaves;
			foreach (WaveState ws in waves)
			{
				if (!_started.Contains(ws))
					return ws;
			}
			return null;
		}
	}

	public bool IsBattle
	{
		// Without timer stages, the level counts as a battle once any wave has started.
		get { return null != CurrentTimerStage ? CurrentTimerStage.type == StageType.Battle : _started.Count > 0; }
	}

	private bool IsSurvival
	{
		get { return null != _levelSL && GameModesExpansions.IsSurvival(LevelManager.Instance.CurrentMode) && SurvivalStagesCount > 0; }
	}

	public override void Awake()
	{
		_instance = this;
		base.Awake();
		PrimeForKillsEnabled = true;
		DifficultyCoef = 1f;
		WaveHpSet = new HashSet<string>();
		HintsPool = new ObjectPool<GameEntity>();
		StageWaves = new WaveState[0];
		_enemiesContainer = new GameObject("_Enemies").transform;
		// The pool passes the creep type to the creator as its argument. CreateEnemy returns null
		// for an empty or unknown type, and SpawnEnemy handles that case.
		EnemyPool = new ReusableObjectPool<BaseEnemyEntity>(new DefaultCreator<BaseEnemyEntity>(arg => CreateEnemy(arg as string)));
	}

	private void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	private BaseEnemyEntity CreateEnemy(string creepType)
	{
		if (string.IsNullOrEmpty(creepType))
			return null;
		// The lookup uses the lowercase name, but creepType keeps the original case, and that is
		// the value the pool matches against.
		GameObject prefab = Library.Instance.GetCreepByName(creepType.ToLower());
		if (null == prefab)
			return null;
		GameObject go = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
		go.transform.parent = _enemiesContainer;
		BaseEnemyEntity enemy = go.GetComponent<BaseEnemyEntity>();
		if (null == enemy)
		{
			Destroy(go);
			return null;
		}
		enemy.creepType = creepType;
		enemy.WarmUp();
		// The enemy is warmed up and then left inactive until SpawnEnemy activates it.
		go.SetActive(false);
		return enemy;
	}

	#region Loading
	public void LoadWaves(LevelSL levelSL)
	{
		// Stops coroutines and deactivates every busy enemy before the wave data is replaced.
		StopWaves();
		ClearEnemies();
		_levelSL = levelSL;
		// Uses the waves inside the level if it has them, and otherwise the current waves file.
		// When neither gives waves, it logs an error and continues with an empty set.
		_waves = null != levelSL.waves ? levelSL.waves : XMLMapLoader.LoadWavesFile(LevelManager.Instance.CurrentWavesFile, false);
		if (null == _waves)
		{
			Logger.LogError("WavesManager: no waves for level " + levelSL.key);
			_waves = new Waves();
		}
		// A difficulty coefficient of zero or less falls back to 1.
		DifficultyCoef = levelSL.difficultyCoef > 0f ? levelSL.difficultyCoef : 1f;
		_stages = _waves.timers ?? new StageSL[0];
		_checkpoints.Clear();
		_started.Clear();
		_finished.Clear();
		_pendingSpawns = 0;
		_stageOver = false;
		GlobalPlayTime = 0f;
		StageTime = 0f;
		CurrentWaveState = null;
		CurrentTimerStage = null;
		CurrentSurvivalStage = 0;
		CurrentKilledWaves = 0;
		// -1 means that no timer stage has been entered yet.
		_stageIndex = -1;
		if (MapManager.Instance.PathManager != null)
			MapManager.Instance.InitWays(_waves.ways);

		List<WaveState> states = new List<WaveState>();
		foreach (Wave wave in _waves.OrderedWaves)
			states.Add(CreateWaveState(wave, 0f));
		RepeatSettings repeat = _waves.repeatSettings;
		// Repeats are only added when the level has no timer stages. The health increase grows
		// with the repeat number r and is divided by healthIncPeriod when that is positive. For
		// example, with healthIncPercent 10 and no period, repeat 3 gets 30.
		if (null != repeat && repeat.repeatsCount > 0 && _stages.Length == 0)
		{
			// The range is clamped to existing waves, and a start after the end adds nothing for
			// that repeat.
			int end = Mathf.Min(repeat.endWaveIndex, _waves.OrderedWaves.Length - 1);
			for (int r = 1; r <= repeat.repeatsCount; r++)
			{
				float inc = repeat.healthIncPercent * (repeat.healthIncPeriod > 0 ? r / repeat.healthIncPeriod : r);
				for (int i = Mathf.Max(0, repeat.startWaveIndex); i <= end; i++)
					states.Add(CreateWaveState(_waves.OrderedWaves[i], inc));
			}
		}
		// Indexes are assigned after the repeats are added, so each repeated wave gets its own
		// index and key, such as "creep_7".
		for (int i = 0; i < states.Count; i++)
		{
			states[i].waveIndex = i;
			states[i].key = states[i].Wave.enemyType + "_" + i;
		}
		_allWaves = states.ToArray();
		StageWaves = _allWaves;
	}

	private WaveState CreateWaveState(Wave wave, float healthInc)
	{
		WaySL way = wave.way;
		// A way without paths is replaced by the Waves entry with the same index, and a missing
		// way falls back to the first way.
		if (null != way && (null == way.OrderedPaths || way.OrderedPaths.Length == 0) && null != _waves.ways)
			way = _waves.GetWayWithIndex(way.index);
		if (null == way && null != _waves.ways && _waves.ways.Length > 0)
			way = _waves.ways[0];
		WaveState ws = new WaveState(wave, way);
		ws.healthIncPercent = healthInc;
		return ws;
	}

	private Node<MapWaypointEntity>[] Checkpoints(WaySL way)
	{
		Node<MapWaypointEntity>[] nodes;
		// Returns an empty path when the way, its paths or the path manager is missing. This
		// result is not cached.
		if (null == way || null == way.OrderedPaths || null == MapManager.Instance.PathManager)
			return new Node<MapWaypointEntity>[0];
		if (!_checkpoints.TryGetValue(way, out nodes))
		{
			nodes = MapManager.Instance.PathManager.OrderedPathsToCheckpoints(way.OrderedPaths);
			_checkpoints.Add(way, nodes);
		}
		return nodes;
	}
	#endregion

	#region Flow
	public void StartWaves()
	{
		isActive = true;
		SpawnTotems();
		// With timer stages, stage 0 is entered. Otherwise every wave is scheduled from time 0 and
		// a null stage is announced.
		if (_stages.Length > 0)
			EnterStage(0);
		else
		{
			ScheduleWaves(_allWaves, 0f);
			RaiseStageChanged(null, 0);
		}
	}

	public void StopWaves()
	{
		isActive = false;
		// Stopping the coroutines drops delayed spawns and pending totems, so the pending count is
		// reset to match.
		StopAllCoroutines();
		_pendingSpawns = 0;
	}

	private void ClearEnemies()
	{
		_alive.Clear();
		// Iterates over a copy of the busy set. _alive is cleared and waveState is nulled first,
		// so these deactivations count toward no wave.
		foreach (BaseEnemyEntity enemy in EnemyPool.BusyObjects.ToArray())
		{
			enemy.waveState = null;
			enemy.Deactivate();
		}
	}

	public void StartNextSurvivalStage()
	{
		// Only acts after a survival stage has ended. Moving to the next stage widens the range
		// that CanStart allows.
		if (!_stageOver)
			return;
		_stageOver = false;
		CurrentSurvivalStage++;
	}

	/// <summary>
	/// Delays add up. From 0, delays of 5, 10 and 0 give start times of 5, 15 and 15. Negative
	/// delays count as 0.
	/// </summary>
	private void ScheduleWaves(WaveState[] waves, float from)
	{
		float t = from;
		foreach (WaveState ws in waves)
		{
			t += Mathf.Max(0f, ws.Wave.waveDelay);
			ws.playTimeWhenSpawn = t;
		}
	}

	private WaveState[] WavesOfStage(StageSL stage)
	{
		if (null == stage.waveIndexes)
			return new WaveState[0];
		// Indexes outside the wave list are silently dropped.
		return stage.waveIndexes.Where(w => w.index >= 0 && w.index < _allWaves.Length).Select(w => _allWaves[w.index]).ToArray();
	}

	private void EnterStage(int index)
	{
		_stageIndex = index;
		StageTime = 0f;
		CurrentTimerStage = _stages[index];
		CurrentTimerStage.stageIndex = index;
		CurrentTimerStage.startTime = GlobalPlayTime;
		CurrentTimerStage.endTime = GlobalPlayTime + CurrentTimerStage.time;
		WaveState[] waves = WavesOfStage(CurrentTimerStage);
		if (CurrentTimerStage.type == StageType.Build)
		{
			// A build stage with no waves shows the waves of the next battle stage that has any,
			// so the HUD can list them in advance.
			for (int i = index + 1; i < _stages.Length && waves.Length == 0; i++)
			{
				if (_stages[i].type == StageType.Battle)
					waves = WavesOfStage(_stages[i]);
			}
		}
		else
		{
			// Battle start times are relative to StageTime, which was just reset to 0.
			ScheduleWaves(waves, 0f);
			MapManager.Instance.OnBattleStarted();
		}
		StageWaves = waves;
		RaiseStageChanged(CurrentTimerStage, index);
	}

	private void RaiseStageChanged(StageSL stage, int index)
	{
		if (null != onStageChanged)
			onStageChanged(this, new StageChangedEventArgs(stage, index, StageWaves));
	}

	public override void Update()
	{
		base.Update();
		// Neither clock advances outside Play, so wave schedules, spawn timers, delayed spawns and
		// totems all pause with the game.
		if (!isActive || !GameManager.Exists || GameManager.Instance.currentGameState != GameStates.Play)
			return;
		float dt = Time.deltaTime;
		GlobalPlayTime += dt;
		StageTime += dt;

		// Without timer stages, every frame counts as battle.
		bool battle = null == CurrentTimerStage || CurrentTimerStage.type == StageType.Battle;
		if (battle)
		{
			foreach (WaveState ws in StageWaves)
			{
				if (!_started.Contains(ws) && StageTime >= ws.playTimeWhenSpawn && CanStart(ws))
					StartWave(ws);
			}
		}
		foreach (WaveState ws in _started.ToArray())
		{
			if (ws.isRunning)
				SpawnDue(ws);
		}
		// Moves on when the stage time is up and a next stage exists. A battle stage also waits
		// until each of its waves has started. The last stage is never left.
		if (null != CurrentTimerStage && StageTime >= CurrentTimerStage.time && _stageIndex + 1 < _stages.Length
			&& (!battle || StageWaves.All(w => _started.Contains(w))))
			EnterStage(_stageIndex + 1);
	}

	private bool CanStart(WaveState ws)
	{
		// In survival mode, only waves up to the current stage's last index may start, and none
		// may start after the stage is over.
		return !_stageOver && (!IsSurvival || ws.waveIndex <= LastWaveIndexInCurrentStage);
	}

	private void StartWave(WaveState ws)
	{
		// Start times are scheduled on StageTime, but the spawn clocks run on GlobalPlayTime. The
		// first swarm is due at once, and each included wave waits for its own delay.
		ws.Refresh();
		_started.Add(ws);
		ws.isRunning = true;
		ws.spawningTime = GlobalPlayTime;
		ws.nextSpawnTime = GlobalPlayTime;
		for (int i = 0; i < ws.Wave.includedWaves.Length; i++)
			ws.nextIncludedSpawnTime[i] = GlobalPlayTime + Mathf.Max(0f, ws.Wave.includedWaves[i].waveDelay);
		CurrentWaveState = ws;
		if (GameManager.Instance.SessionState != null)
			GameManager.Instance.SessionState.AddWave();
		MapManager.Instance.OnBattleStarted();
		if (null != onWaveChanged)
			onWaveChanged(this, new WaveChangedEventArgs(ws, StageWaves));
		SpawnDue(ws);
	}

	private void SpawnDue(WaveState ws)
	{
		Wave wave = ws.Wave;
		Node<MapWaypointEntity>[] checkpoints = Checkpoints(ws.Way);
		// Catches up after long frames by spawning several swarms at once. With count 10,
		// swarmCount 3 and spawnTimer 2, it spawns 3, 3, 3 and then 1 at t, t+2, t+4 and t+6. A
		// swarmCount of zero or less counts as 1, and the 0.01 floor on the timer makes sure the
		// loop ends.
		while (ws.spawnedEnemies < wave.count && GlobalPlayTime >= ws.nextSpawnTime)
		{
			int swarm = Mathf.Min(Mathf.Max(1, wave.swarmCount), wave.count - ws.spawnedEnemies);
			for (int s = 0; s < swarm; s++)
				SpawnEnemy(wave.enemyType, null, checkpoints, 0, null, s, ws);
			ws.spawnedEnemies += swarm;
			ws.nextSpawnTime += Mathf.Max(0.01f, wave.spawnTimer);
		}
		bool done = ws.spawnedEnemies >= wave.count;
		for (int i = 0; i < wave.includedWaves.Length; i++)
		{
			Wave included = wave.includedWaves[i];
			// An included wave uses its own way only when that way has paths, and otherwise uses
			// its parent's way.
			WaySL way = null != included.way && null != included.way.OrderedPaths ? included.way : ws.Way;
			while (ws.spawnedIncludedEnemies[i] < included.count && GlobalPlayTime >= ws.nextIncludedSpawnTime[i])
			{
				SpawnEnemy(included.enemyType, null, Checkpoints(way), 0, null, 0, ws);
				ws.spawnedIncludedEnemies[i]++;
				ws.nextIncludedSpawnTime[i] += Mathf.Max(0.01f, included.spawnTimer);
			}
			// The wave stops running only when the main wave and every included wave have spawned
			// their full counts. Whether it is finished still depends on the kill count.
			done &= ws.spawnedIncludedEnemies[i] >= included.count;
		}
		if (done)
		{
			ws.isRunning = false;
			CheckWaveKilled(ws);
		}
	}

	private BaseEnemyEntity SpawnEnemy(string enemyType, Transform spawnPoint, Node<MapWaypointEntity>[] checkpoints, int targetCheckpointIdx, Node<MapWaypointEntity> currentNode, int swarmIndex, WaveState ws)
	{
		// Takes a free pooled enemy whose creepType matches. When none comes back, the wave's
		// total drops by one so the wave can still finish.
		BaseEnemyEntity enemy = EnemyPool.GetFreeObject(e => e.creepType == enemyType, enemyType);
		if (null == enemy)
		{
			if (null != ws)
				ws.totalCreepsCount--;
			return null;
		}
		enemy.waveState = ws;
		enemy.info.transform.parent = _enemiesContainer;
		if (null != ws)
		{
			_alive.Add(enemy);
			// Removing the handler before adding it keeps exactly one subscription on a pooled
			// enemy that is reused.
			enemy.onDeactivated -= EnemyDeactivated;
			enemy.onDeactivated += EnemyDeactivated;
		}
		MoveByPathComponent move = enemy.moveComponent as MoveByPathComponent;
		if (null != move)
		{
			move.currentPosition = null != spawnPoint ? spawnPoint.position : Vector3.zero;
			if (null != spawnPoint)
				enemy.info.transform.position = spawnPoint.position;
			move.InitPath(checkpoints, targetCheckpointIdx, currentNode);
		}
		enemy.SpawnAtTile(0, null == ws ? null : ws.Wave);
		enemy.Activate();
		if (null != move)
		{
			move.swarmIndex = swarmIndex;
			// An enemy whose path gives no current node stays in place and is logged as "(no
			// path)".
			move.isAbleToMove = null != move.CurrentVectorNode;
		}
		Debug.Log("WavesManager: spawned " + enemyType + " at " + enemy.info.transform.position + (null == move || move.isAbleToMove ? "" : " (no path)"));
		return enemy;
	}

	public void SpawnEnemyWithDelay(string enemyType, Transform spawnPoint, Node<MapWaypointEntity>[] checkpoints, int targetCheckpointIdx, Node<MapWaypointEntity> currentNode, int swarmIndex, WaveState ws, float delay)
	{
		// The pending count is raised before the coroutine starts, so a win check in between
		// cannot see zero.
		_pendingSpawns++;
		StartCoroutine(SpawnLater(enemyType, spawnPoint, checkpoints, targetCheckpointIdx, currentNode, swarmIndex, ws, delay));
	}

	private IEnumerator SpawnLater(string enemyType, Transform spawnPoint, Node<MapWaypointEntity>[] checkpoints, int targetCheckpointIdx, Node<MapWaypointEntity> currentNode, int swarmIndex, WaveState ws, float delay)
	{
		float until = GlobalPlayTime + delay;
		// Waits on play time, so paused time does not count toward the delay.
		while (GlobalPlayTime < until)
			yield return null;
		_pendingSpawns--;
		spawningEnemies = _pendingSpawns > 0;
		// If the game has left Play by then, the enemy is dropped and the wave's total is lowered
		// instead. Either way, the wave is checked again.
		if (GameManager.Instance.currentGameState == GameStates.Play)
			SpawnEnemy(enemyType, spawnPoint, checkpoints, targetCheckpointIdx, currentNode, swarmIndex, ws);
		else if (null != ws)
			ws.totalCreepsCount--;
		if (null != ws)
			CheckWaveKilled(ws);
	}

	private void SpawnTotems()
	{
		Map<MapWaypointEntity> map = MapManager.Instance.map;
		if (null == map || null == map.AllTiles)
			return;
		foreach (FieldTileEntity tile in map.AllTiles)
		{
			// Occupied tiles are skipped. Only a tile's first totem is scheduled.
			if (null == tile.entitySL || null == tile.entitySL.mapObjects || tile.occupied)
				continue;
			foreach (MapObjectSL mapObject in tile.entitySL.mapObjects)
			{
				if (mapObject.objectType != MapObjectTypes.Totem)
					continue;
				Node<MapWaypointEntity> node = MapManager.Instance.PathManager == null ? null : MapManager.Instance.PathManager.GetPathNodeByKey(tile.name);
				StartCoroutine(SpawnTotemLater(mapObject, tile, node));
				break;
			}
		}
	}

	private IEnumerator SpawnTotemLater(MapObjectSL mapObject, FieldTileEntity tile, Node<MapWaypointEntity> node)
	{
		float until = GlobalPlayTime + mapObject.timer;
		while (GlobalPlayTime < until)
			yield return null;
		// A totem has no wave, so it never enters _alive and never counts toward a wave's end.
		BaseEnemyEntity totem = SpawnEnemy(mapObject.name, tile.info.transform, new Node<MapWaypointEntity>[0], 0, node, 0, null);
		// The tile is marked occupied by the totem only when it has no path node.
		if (null != totem && null == node)
		{
			tile.occupiedBy = totem;
			tile.occupied = true;
		}
		// When a totem stands on a path node of a non-build tile, all paths and the locked nodes
		// are recomputed.
		if (null != node && tile.tileType != TileTypes.Build)
			UpdatePaths(true);
	}
	#endregion

	#region Kills
	public void AddCreepReachedFinish(WaveState ws, BaseEnemyEntity enemy)
	{
		CountGone(ws, enemy);
	}

	public void AddCreepKillList(WaveState ws, BaseEnemyEntity enemy)
	{
		Debug.Log("WavesManager: " + enemy.creepType + " killed");
		CountGone(ws, enemy);
	}

	/// <summary>
	/// An enemy of a wave that leaves the field without being killed or reaching a lives tile
	/// still counts as gone, so its wave can end.
	/// </summary>
	private void EnemyDeactivated(object sender, EventArgs e)
	{
		BaseEnemyEntity enemy = sender as BaseEnemyEntity;
		if (null != enemy && _alive.Contains(enemy))
			CountGone(enemy.waveState, enemy);
	}

	private void CountGone(WaveState ws, BaseEnemyEntity enemy)
	{
		// An enemy that is not in _alive is ignored. So a kill followed by that enemy's
		// deactivation counts once.
		if (null == ws || !_alive.Remove(enemy))
			return;
		ws.killedCount++;
		CheckWaveKilled(ws);
	}

	private void CheckWaveKilled(WaveState ws)
	{
		// A wave finishes once: it must have started, stopped spawning, and have at least as many
		// counted-gone enemies as its total.
		if (_finished.Contains(ws) || !_started.Contains(ws) || ws.isRunning || ws.killedCount < ws.totalCreepsCount)
			return;
		_finished.Add(ws);
		CurrentKilledWaves++;
		if (null != onWaveKilled)
			onWaveKilled(this, new WaveChangedEventArgs(ws, StageWaves));
		if (!GameManager.Exists || GameManager.Instance.currentGameState != GameStates.Play)
			return;
		// Using the cumulative counts, stage 0 with wavesCount 5 ends after the fifth killed wave,
		// and the game switches to StageOver.
		if (IsSurvival && CurrentSurvivalStage < SurvivalStagesCount && CurrentKilledWaves >= _levelSL.stages[CurrentSurvivalStage].wavesCount)
		{
			_stageOver = true;
			GameManager.Instance.SetState(GameStates.StageOver, EventArgs.Empty);
		}
		else if (!IsSurvival && _finished.Count >= _allWaves.Length && _pendingSpawns == 0)
			GameManager.Instance.FinishLevel(GameStates.Win);
	}
	#endregion

	#region Calls
	public bool CheckWaveCountLimitaionForNextWaveCall()
	{
		WaveState next = NextWaveState;
		if (null == next || !isActive || !CanStart(next))
			return false;
		// Counts the started waves that have not yet finished.
		return _started.Count(ws => !_finished.Contains(ws)) < MaxRunningWavesForCall;
	}

	/// <summary>
	/// Starts the next wave (or ends a build stage) at once; the bonus is one gold a second saved,
	/// raised by the next-wave bonus talents, and is paid into the session gold.
	/// </summary>
	public int CallNextWave()
	{
		if (!isActive)
			return 0;
		float saved;
		if (null != CurrentTimerStage && CurrentTimerStage.type == StageType.Build)
		{
			// Ending a build stage saves its remaining time. With no stage after it, nothing
			// happens and no gold is paid.
			saved = Mathf.Max(0f, CurrentTimerStage.time - StageTime);
			if (_stageIndex + 1 >= _stages.Length)
				return 0;
			EnterStage(_stageIndex + 1);
		}
		else
		{
			WaveState next = NextWaveState;
			if (null == next || !CanStart(next))
				return 0;
			// Every unstarted wave is moved earlier by the saved time, which keeps their spacing.
			// With StageTime 20, the next wave at 30 and the one after at 45, 10 seconds are saved
			// and the later wave moves to 35.
			saved = Mathf.Max(0f, next.playTimeWhenSpawn - StageTime);
			foreach (WaveState ws in StageWaves)
			{
				if (!_started.Contains(ws))
					ws.playTimeWhenSpawn -= saved;
			}
			StartWave(next);
		}
		float bonus = saved;
		// Talent bonuses apply only when a profile is loaded and some time was saved.
		if (null != ProfileManager.Instance && null != ProfileManager.Instance.Profile && bonus > 0f)
		{
			bonus = BaseTalent.Instance.ModFloatType(bonus, TalentsNameTypes.IncreaseNextWaveBonusMoney);
			bonus = BaseTalent.Instance.ModFloatType(bonus, TalentsNameTypes.IncreaseNextWaveBonusAndPrimeSpeed);
		}
		// The bonus is floored, so 7.9 seconds pays 7 gold, and nothing is paid below one.
		int gold = Mathf.FloorToInt(bonus);
		if (gold > 0)
			GameManager.Instance.modifierComponent.ApplyModifier(GameManager.CreateModifier(ModifierFieldTypes.Gold, gold), false);
		return gold;
	}

	public void UpdatePaths(bool updateLockedNodes)
	{
		GraphPathFinder2<MapWaypointEntity> paths = MapManager.Instance.PathManager;
		if (null == paths)
			return;
		paths.UpdateAllPaths();
		if (updateLockedNodes)
			paths.UpdateLockedNodes();
	}

	public void AffectAllWithMagic(Cards magicType)
	{
		// The flag is true only while this loop runs.
		KillAllInProgress = true;
		foreach (BaseEnemyEntity enemy in EnemyPool.BusyObjects.ToArray())
		{
			if (!enemy.isActive || !enemy.isAlive)
				continue;
			// One spell is applied at each active, living enemy. When the pool has no spell left,
			// the remaining enemies are skipped.
			BaseMagicEntity magic = MapManager.Instance.MagicPool.GetFreeObject(m => m.magicType == magicType, magicType);
			if (null == magic)
				break;
			magic.info.transform.position = enemy.info.transform.position;
			magic.ApplyAtGameEntity(enemy);
		}
		KillAllInProgress = false;
	}

	public void RemoveAllHints()
	{
		// Each busy hint is deactivated and returned to the pool, working from a copy of the busy
		// set.
		foreach (GameEntity hint in HintsPool.BusyObjects.ToArray())
		{
			hint.Deactivate();
			HintsPool.ReleaseObject(hint);
		}
	}
	#endregion
}
