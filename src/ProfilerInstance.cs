/*
 * The instance registers itself in Awake, so the last one awakened wins. Write stamps each line
 * with the seconds since the level loaded. Damage and shot totals collect in name-keyed
 * dictionaries, and money in one counter. In OnDestroy the registered instance appends the TOTAL
 * lines and then overwrites profiler.log in the persistent data folder with the whole text.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using com.fenbenix.td.affecting;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.entities;
using com.fenbenix.td.entities.enemies;

// Balance log of a session: every damage, ability, money and tower event with per-tower totals, written out when it ends.
public class ProfilerInstance : MonoBehaviour
{
	private static ProfilerInstance _instance;

	/// <summary>
	/// The text only grows while the instance lives; nothing reaches the disk before OnDestroy.
	/// </summary>
	private readonly StringBuilder _log = new StringBuilder();
	/// <summary>
	/// Keyed by object name, so towers that share a name add into one total.
	/// </summary>
	private readonly Dictionary<string, float> _towerDamage = new Dictionary<string, float>();
	private readonly Dictionary<string, int> _towerShots = new Dictionary<string, int>();
	private int _moneyIncome;

	public static bool Exists
	{
		get { return _instance != null; }
	}

	public static ProfilerInstance Instance
	{
		get { return _instance; }
	}

	private void Awake()
	{
		_instance = this;
	}

	private void OnDestroy()
	{
		// A replaced instance returns here and writes no file.
		if (_instance != this)
			return;
		_instance = null;
		Write("TOTAL money " + _moneyIncome);
		foreach (KeyValuePair<string, float> pair in _towerDamage)
		{
			int shots;
			// Shot counts default to 0 for a tower with damage but no recorded shots; a tower that
			// shot but did no damage gets no TOTAL line, because the loop only walks the damage
			// keys.
			_towerShots.TryGetValue(pair.Key, out shots);
			Write("TOTAL tower " + pair.Key + " damage " + pair.Value + " shots " + shots);
		}
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "profiler.log"), _log.ToString());
	}

	private void Write(string line)
	{
		// Each line looks like "12.34 MONEY wave 50".
		_log.Append(Time.timeSinceLevelLoad.ToString("0.00")).Append(' ').AppendLine(line);
	}

	private static string NameOf(object entity)
	{
		Component component = entity as Component;
		// Components are logged by their object's name, null as "none", and anything else by its
		// ToString.
		return component != null ? component.name : (entity == null ? "none" : entity.ToString());
	}

	public void AddAbilityApplyLogRecord(BaseTowerEntity tower, AbilitySettingsSL settings, float unapplyTime, string enemyName)
	{
		// The tower overloads only resolve a name and forward to the string versions.
		AddAbilityApplyLogRecord(NameOf(tower), settings, unapplyTime, enemyName);
	}

	public void AddAbilityApplyLogRecord(string entityName, AbilitySettingsSL settings, float unapplyTime, string enemyName)
	{
		Write("ABILITY apply " + entityName + " " + settings.abilityType + " on " + enemyName + " until " + unapplyTime);
	}

	public void AddAbilityRemoveLogRecord(BaseTowerEntity tower, AbilitySettingsSL settings, string enemyName, float nextApplyTime)
	{
		AddAbilityRemoveLogRecord(NameOf(tower), settings, enemyName, nextApplyTime);
	}

	public void AddAbilityRemoveLogRecord(string entityName, AbilitySettingsSL settings, string enemyName, float nextApplyTime)
	{
		Write("ABILITY remove " + entityName + " " + settings.abilityType + " from " + enemyName + " next " + nextApplyTime);
	}

	public void AddAbilityAppliedLogRecord(Modifier modifier, IAbility ability)
	{
		Write("ABILITY applied " + ability + " modifier " + modifier);
	}

	public void AddAbilityPingUpLogRecord(BaseTowerEntity tower, IAffectable destination, IAbility ability)
	{
		Write("ABILITY ping " + NameOf(tower) + " " + ability + " on " + NameOf(destination));
	}

	public void AddDamageLogRecord(IGameEntity source, string destinationName, float before, float delta, float after)
	{
		Write("DAMAGE " + NameOf(source) + " -> " + destinationName + " " + before + " " + delta + " " + after);
	}

	public void AddSpeedLogRecord(IGameEntity source, string destinationName, float before, float delta, float after)
	{
		Write("SPEED " + NameOf(source) + " -> " + destinationName + " " + before + " " + delta + " " + after);
	}

	public void AddAffectLogRecord(IGameEntity source, IAffectable destination, Modifier modifier)
	{
		Write("AFFECT " + NameOf(source) + " -> " + NameOf(destination) + " " + modifier);
	}

	public void AddDamageTypeLogRecord(IGameEntity source, IAffectable destination, Modifier modifier)
	{
		Write("DAMAGETYPE " + NameOf(source) + " -> " + NameOf(destination) + " " + modifier);
	}

	public void AddMagicLogRecord(string magic, string target, float value)
	{
		Write("MAGIC " + magic + " -> " + target + " " + value);
	}

	public void AddMoneyLogRecord(int money, string source)
	{
		Write("MONEY " + source + " " + money);
	}

	public void OnDamage(BaseTowerEntity tower, WaveState wave, float damage)
	{
		string name = NameOf(tower);
		float total;
		// A tower not seen before starts from 0: damage of 10 and then 5 gives 15.
		_towerDamage.TryGetValue(name, out total);
		_towerDamage[name] = total + damage;
	}

	public void OnMoneyIncome(int money, WaveState wave)
	{
		_moneyIncome += money;
	}

	public void OnTowerShoot(BaseTowerEntity tower, WaveState wave)
	{
		string name = NameOf(tower);
		int shots;
		_towerShots.TryGetValue(name, out shots);
		// Counts one shot per call, keyed by name like the damage totals.
		_towerShots[name] = shots + 1;
	}

	public void OnTowerBuild(BaseTowerEntity tower, FieldTileEntity tile)
	{
		Write("BUILD " + NameOf(tower) + " on " + NameOf(tile));
	}
}
