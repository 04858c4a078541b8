/*
 * Defines the XML-serialized wave configuration and the runtime records built from it. Waves is
 * the root: it holds stages, ways made of tile-to-tile paths, the ordered wave list, repeat
 * settings and generation settings. Each Wave names an enemy type, a count, timing values and
 * optional included waves. Fields marked XmlIgnore or JsonIgnore are filled at runtime rather than
 * read from data, WaveState tracks spawning progress for one wave on one way, and Path<T> holds a
 * search result over waypoint nodes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using JsonFx.Json;

using com.fenbenix.td.core;
using com.fenbenix.td.ai;
using com.fenbenix.td.affecting.abilities;

namespace com.fenbenix.td.entities.enemies 
{
	public class Waves : ICloneable
    {
		[XmlAttribute("name")]
		public string name;

		[XmlAttribute("wavesCount")]
		public int wavesCount;
		
		public RepeatSettings repeatSettings;

		[XmlArray("timers")]
		[XmlArrayItem(typeof(StageSL), ElementName = "stage")]
		public StageSL[] timers;

		[XmlArray("ways")]
		[XmlArrayItem(typeof(WaySL), ElementName = "way")]
		public WaySL[] ways;

		[XmlArray("data")]
		[XmlArrayItem(typeof(Wave), ElementName = "wave")]
		public Wave[] OrderedWaves;
		
		[XmlElement("generationSetting")]
		public WavesGenerationSetting generationSetting;
		
		//------------------------------------------------------------------------------------
		
		public Waves()
        {
			// An object created in code has an empty wave list rather than null until the
			// serializer fills it.
			this.OrderedWaves = new Wave[0];
			name = string.Empty;
		}

		//------------------------------------------------------------------------------------

		public WaySL GetWayWithIndex(int index)
        {
			// Linear search that returns the first way whose index matches, or null. With
			// duplicate indexes, the later entries are never returned.
			foreach(WaySL way in ways)
            {
				if(way.index == index)
                {
					return way;
				}
			}

			return null;
		}
		
		public object Clone()
        {
			// The copy gets name, wavesCount and the three arrays; repeatSettings and
			// generationSetting are not set on it.
			Waves waves = new Waves();
			waves.name = name;
			waves.wavesCount = wavesCount;
			waves.timers = CloneUtils.CloneArray<StageSL>(timers);
			waves.ways = CloneUtils.CloneArray<WaySL>(ways);
			waves.OrderedWaves = CloneUtils.CloneArray<Wave>(OrderedWaves);
			return waves;
		}
	}
	
	
	#region StageSL

	public class StageSL : ICloneable {
		
		[XmlAttribute("type")]
		public StageType type;
		
		[XmlAttribute("prime")]
		public int prime;
		
		[XmlAttribute("time")]
		public float time;
		
		[XmlArray("indexes")]
		[XmlArrayItem(typeof(WaveIndexSL), ElementName = "wave_index")]
		public WaveIndexSL[] waveIndexes;
		
		/// <summary>
		/// Runtime-only stage data, skipped by both serializers but still copied by Clone.
		/// </summary>
		[XmlIgnore]
		[JsonIgnore]
		public int stageIndex;

		[XmlIgnore]
		[JsonIgnore]
		public float startTime;

		[XmlIgnore]
		[JsonIgnore]
		public float endTime;
		
		public StageSL()
		{
		}
		
		public object Clone()
		{
			StageSL ss = new StageSL();
			ss.type = type;
			ss.prime = prime;
			ss.time = time;
			ss.waveIndexes = CloneUtils.CloneArray<com.fenbenix.td.entities.enemies.WaveIndexSL>(waveIndexes);
			ss.stageIndex = stageIndex;
			ss.startTime = startTime;
			ss.endTime = endTime;
			
			return ss;
		}
	}
	
	#endregion StageSL
	
	//---------------------------------------------------------------------
	//---------------------------------------------------------------------
	
	#region WaveIndexSL
	
	public class WaveIndexSL : ICloneable {		
		
		[XmlAttribute("index")]
		public int index;
		
		public WaveIndexSL()
		{
		}
		
		public object Clone()
		{
			WaveIndexSL wis = new WaveIndexSL();
			wis.index = index;
			
			return wis;
		}
	}
	#endregion WaveIndexSL

	//---------------------------------------------------------------------
	//---------------------------------------------------------------------

	#region WaySL

	public class WaySL : ICloneable {

		[XmlAttribute("index")]
		public int index;

		[XmlArray("graphpaths")]
		[XmlArrayItem(typeof(PathSL), ElementName = "graphpath")]
		public PathSL[] OrderedPaths;
		
		public WaySL()
		{
		}
		
		public object Clone()
		{
			WaySL ways = new WaySL();
			ways.index = index;
			ways.OrderedPaths = CloneUtils.CloneArray<PathSL>(OrderedPaths);
			return ways;
		}
    }

    #endregion
	
    //---------------------------------------------------------------------
    //---------------------------------------------------------------------
	
	#region Wave
    
	public class Wave : ICloneable
    {
		/// <summary>
		/// Bound to the number attribute despite the field name.
		/// </summary>
		[XmlAttribute("number")]
		public int _number;
		
		[XmlAttribute("enemyType")]
		public string enemyType;

		[XmlAttribute("icon")]
		public string icon;
		
		/// <summary>
		/// Defaults to 1 when the attribute is absent.
		/// </summary>
		[XmlAttribute("hpCoef")]
		public float hpCoef = 1f;
		
		[XmlAttribute("spawnTimer")]
		public float spawnTimer;
		
		[XmlAttribute("count")]
		public int count;
		
		[XmlAttribute("swarmCount")]
		public int swarmCount;
		
		[XmlAttribute("waveDelay")]
		public float waveDelay;

		[XmlElement(typeof(WaySL), ElementName = "way")]
		public WaySL way;

		[XmlElement(typeof(SettingSL), ElementName = "setting")]
		public SettingSL setting;
		
		[XmlArray("include")]
		[XmlArrayItem(typeof(Wave), ElementName = "wave")]
		public Wave[] includedWaves;
		
		/// <summary>
		/// Filled at runtime. Neither this field nor waveAbility is copied by Clone.
		/// </summary>
		[XmlIgnore]
		public GameEntitySL waveCreep;

		[XmlIgnore]
		public AbilitySL waveAbility;
		
		public float RewardGold 
        {
			get 
			{
				// Requires waveCreep to be set. For example, a count of 12 with a creepReward of 5
				// gives 60.
				return (count * waveCreep.creepReward);
			}
		}
        public Wave()
        {
        }

        public object Clone()
        {
			Wave waveCloning = new Wave();
			waveCloning._number = this._number;
			waveCloning.enemyType = this.enemyType;
			waveCloning.icon = this.icon;
			waveCloning.hpCoef = this.hpCoef;
			waveCloning.spawnTimer = this.spawnTimer;
			waveCloning.count = this.count;
			waveCloning.swarmCount = this.swarmCount;
			waveCloning.waveDelay = this.waveDelay;
			// way is deep-copied and included waves go through CloneArray, but setting is shared
			// by reference between the original and the copy.
			waveCloning.way = (this.way == null)? null: this.way.Clone() as WaySL;
			waveCloning.setting = this.setting;
			waveCloning.includedWaves = CloneUtils.CloneArray<Wave>(includedWaves);
			return waveCloning;
		}
    }

    #endregion
	
	#region PathSL
	
	public class PathSL : ICloneable
    {		
		[XmlAttribute("fromTile")]
		public string fromTile;
		
		[XmlAttribute("toTile")]
		public string toTile;
		
		/// <summary>
		/// index is excluded from all three serialization schemes, yet Clone copies it and ToString
		/// prints it.
		/// </summary>
		[NonSerialized]
		[JsonIgnore]
		[XmlIgnore]
		public int index;
		
		public PathSL()
        {			
		}
		
		public PathSL(string startTile, string endTile)
        {
			this.fromTile = startTile;
			this.toTile = endTile;
		}
		
		public object Clone()
        {
			PathSL cloneObject = new PathSL();
			cloneObject.fromTile = this.fromTile;
			cloneObject.toTile = this.toTile;
			cloneObject.index = index;
			return cloneObject;
		}
		
		public override String ToString()
        {
			// A path from A to B with index 0 prints as [fromTile = A, toTile = B, index = 0].
			return string.Format ("[fromTile = {0}, toTile = {1}, index = {2}]", this.fromTile, this.toTile, this.index);
		}
	}
	
	#endregion PathSL
	
	#region Path
	
	/// <summary>
	/// Result of a search between two nodes: foundedPath holds the node sequence and status holds
	/// the outcome. pathColor defaults to black.
	/// </summary>
	public class Path<T>where T : IWaypoint
    {
		public Node<T> fromNode;
		public Node<T> toNode;
		
		public List<Node<T>> foundedPath;
		
		public PathStatuses status;
		public UnityEngine.Color pathColor = UnityEngine.Color.black;
		public Path() {

		}
	}
	
	#endregion Path

	//---------------------------------------------------------------------
	//---------------------------------------------------------------------
	
	#region RepeatSettings
	
	public class RepeatSettings
    {
		[XmlAttribute("startWaveIndex")]
		public int startWaveIndex;
		
		[XmlAttribute("endWaveIndex")]
		public int endWaveIndex;
		
		[XmlAttribute("repeatsCount")]
		public int repeatsCount;
		
		[XmlAttribute("healthIncPercent")]
		public float healthIncPercent;
		
		[XmlAttribute("healthIncPeriod")]
		public int healthIncPeriod;
		
		public RepeatSettings()
		{
		}
	}
	
	#endregion RepeatSettings
	
	#region WavesGenerationSetting
	
	public class WavesGenerationSetting
    {
		/// <summary>
		/// These plain public fields serialize as elements named after the fields, unlike the
		/// attribute-bound fields in the classes above.
		/// </summary>
		public int waves_count_min;
		
		public int waves_count_max;
		
		public int creeps_minor_count;
		
		public int creeps_major_count;
		
		[XmlArray("difficultyCoefBonuses")]
		[XmlArrayItem(typeof(DifficultyCoefBonus), ElementName = "bonus")]
		public DifficultyCoefBonus[] difficultyCoefBonuses;

		public float speed_coef = 1.0f;
		
		public float topology_coef = 1.0f;
		
		public float progress_coef = 1.0f;
	
		public float incHpCoef;
		
		public float dpsToHpsCoef = 1.25f;
		
		[XmlArray("creeps_minor")]
		[XmlArrayItem(typeof(RandomCreepSL), ElementName = "creep")]
		public RandomCreepSL[] creeps_minor;
		
		[XmlArray("creeps_major")]
		[XmlArrayItem(typeof(RandomCreepSL), ElementName = "creep")]
		public RandomCreepSL[] creeps_major;
		
		[XmlArray("creeps_included")]
		[XmlArrayItem(typeof(RandomCreepSL), ElementName = "creep")]
		public RandomCreepSL[] creeps_included;
		
		public float ability_chance;

		// Список абилок, которые можно будут заспавнить
		[XmlArray("abilities")]
		[XmlArrayItem("ability")]
		public AbilitySL[] abilities;

		public float included_wave_chance;

		/// <summary>
		/// Searches creeps_minor before creeps_major, so a type present in both lists resolves to
		/// its minor entry; returns null when the type is absent. Both arrays must be non-null, and
		/// creeps_included is not searched.
		/// </summary>
		public RandomCreepSL GetRandomCreepSL(string type)
        {
			for (int i = 0; i < creeps_minor.Length; i++)
            {
				if(creeps_minor[i].type == type)
                {
					return creeps_minor[i];
				}
			}

			for (int i = 0; i < creeps_major.Length; i++)
            {
				if(creeps_major[i].type == type)
                {
					return creeps_major[i];
				}
			}
			return null;
		}
		
		public int GetCountIncrement(string type)
		{	
			for (int i = 0; i < creeps_minor.Length; i++)
            {
				if(creeps_minor[i].type == type)
                {
					return creeps_minor[i].count_increment;
				}
			}
			
			for (int i = 0; i < creeps_major.Length; i++)
            {
				if(creeps_major[i].type == type)
                {
					return creeps_major[i].count_increment;
				}
			}
			
			// Fallback when the type is in neither list. GetCountStart also falls back to 2, and
			// GetCountMax falls back to 20.
			return 2;
		}
		
		public int GetCountStart(string type)
        {	
			for (int i = 0; i < creeps_minor.Length; i++)
            {
				if(creeps_minor[i].type == type)
                {
					return creeps_minor[i].count_start;
				}
			}
			
			for (int i = 0; i < creeps_major.Length; i++)
            {
				if(creeps_major[i].type == type)
                {
					return creeps_major[i].count_start;
				}
			}
			
			return 2;
		}
		
		public int GetCountMax(string type)
        {	
			for (int i = 0; i < creeps_minor.Length; i++)
            {
				if(creeps_minor[i].type == type)
                {
					return creeps_minor[i].count_max;
				}
			}
			
			for (int i = 0; i < creeps_major.Length; i++)
            {
				if(creeps_major[i].type == type)
                {
					return creeps_major[i].count_max;
				}
			}
			
			return 20;
		}
    }
	
	#endregion WavesGenerationSetting
	
	#region WaveState
	
	/// <summary>
	/// Spawn progress for one wave travelling along one way.
	/// </summary>
	public class WaveState 
    {		
		public string key;
		
		public int enemySpawnTileIndex;
		
		public int spawnedEnemies;
		
		public int[] spawnedIncludedEnemies;
		
		public int killedCount;
		
		public float nextSpawnTime;
		
		public float[] nextIncludedSpawnTime;
		
		public float spawningTime;
		
		public bool isRunning;
		
		public int waveIndex;
		
		public float healthIncPercent;
		
		public float playTimeWhenSpawn;
		
		public int totalCreepsCount;
		
	    public WaveState(Wave wave, WaySL way)
        {
	        // Wave and Way are set only here, before Refresh, which relies on Wave being non-null.
	        Wave = wave;
	        Way = way;
	        Refresh();
	    }

	    public Wave Wave { get; private set; }

	    public WaySL Way { get; private set; }

	    public void Refresh() 
        {
			isRunning = false;
			spawnedEnemies = 0;
			// A missing included list is replaced on the shared Wave itself, so later code can
			// loop over it without null checks.
			if(Wave.includedWaves == null)
            {
				Wave.includedWaves = new Wave[0];
			}
			// Counts the wave plus all its included waves. A count of 10 with included counts of 4
			// and 6 gives 20.
			totalCreepsCount = Wave.count;
			foreach(Wave includedWave in Wave.includedWaves)
            {
				totalCreepsCount += includedWave.count;
			}
			// The per-included arrays are rebuilt at the included-list length and zeroed.
			// killedCount, nextSpawnTime, spawningTime and the other fields keep their values.
			spawnedIncludedEnemies = new int[Wave.includedWaves.Length];
			nextIncludedSpawnTime = new float[Wave.includedWaves.Length];
			for(int i=0; i<Wave.includedWaves.Length; i++)
			{
				spawnedIncludedEnemies[i] = 0;
				nextIncludedSpawnTime[i] = 0;
			}
		}
	}
	
	#endregion WaveState
}
