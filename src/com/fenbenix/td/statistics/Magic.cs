/*
 * Records what happens in one level play: SessionState counts tower and magic card use, creep and
 * totem kills and damage, waves, provocations, and the prime, life and sell pool left at the end.
 * Counters kept in SecureInt32 and SecureFloat are replaced with new wrappers on every change.
 * Play time is summed across Pause and Resume from realtimeSinceStartup. Over freezes the state,
 * after which every mutator except AddWave and SetWaves returns early, and CreateSessionAction
 * copies everything into a SessionAction of cloned arrays. MagicCardUsage is the per-card record,
 * serializable to JSON and XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JsonFx.Json;
using System.Xml.Serialization;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.statistics
{
  public class MagicCardUsage : ICloneable
  {
    SecureInt32 _uses = SecureInt32.Zero;

    public MagicCardUsage()
    {

    }

    [JsonName("cardId")]
    [XmlAttribute("cardId")]
    public string CardId { get; set; }

    [JsonName("cardKey")]
    [XmlAttribute("cardKey")]
    public Cards CardKey { get; set; }

    [XmlAttribute("uses")]
    [JsonName("uses")]
    public int Uses
    {
      get { return _uses.Value; }
      // Each assignment builds a new wrapper, so Uses++ reads the value and writes back a fresh
      // SecureInt32.
      set { _uses = new SecureInt32(value); }
    }

    [XmlAttribute("damage")]
    [JsonName("damage")]
    public float Damage { get; set; }

    /// <summary>
    /// Not serialized and not copied by Clone.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public Card Card { get; private set; }

    /// <summary>
    /// Copies the four serialized values; Card is left unset on the copy.
    /// </summary>
    public object Clone()
    {
      MagicCardUsage clone = new MagicCardUsage();
      clone.CardId = CardId;
      clone.CardKey = CardKey;
      clone.Uses = Uses;
      clone.Damage = Damage;
      return clone;
    }
  }

  public class SessionState
  {
    SecureFloat _leftPrime = SecureFloat.Zero;
    SecureFloat _leftLife = SecureFloat.Zero;
    SecureFloat _sellPool = SecureFloat.Zero;
    SecureInt32 _provocations = SecureInt32.Zero;
    SecureInt32 _wavesCount = SecureInt32.Zero;

    /// <summary>
    /// _timer marks the start of the current running stretch; _duration is the sum in whole
    /// seconds.
    /// </summary>
    float _timer;
    bool _isOver;
    int _duration;
    Dictionary<string, TowerCardUsage> _towers;
    Dictionary<string, MagicCardUsage> _magic;
    Dictionary<string, Killing> _creepKillings;
    Dictionary<string, Killing> _totemKillings;

    /// <summary>
    /// Usage entries are keyed by each card Key's ToString, so two cards with the same Key make
    /// ToDictionary throw. The timer starts here, and Result begins as Play.
    /// </summary>
    public SessionState(LevelStatistic ls, float startPrime, float startLife, Card[] towerCards,  Card[] magicCards)
    {
      LevelKey = ls.LevelKey;
      Mode = ls.Mode;
      Result = GameStates.Play;
      _towers = towerCards.ToDictionary(c => c.Key.ToString(), c => new TowerCardUsage()
      {
        CardId = c.Id,
        CardKey = c.Key
      });
      _magic = magicCards.ToDictionary(c => c.Key.ToString(), c => new MagicCardUsage()
      {
        CardId = c.Id,
        CardKey = c.Key
      });
      _creepKillings = new Dictionary<string, Killing>();
      _totemKillings = new Dictionary<string, Killing>();
      _timer = UnityEngine.Time.realtimeSinceStartup;
    }

    public string LevelKey { get; private set; }
    public GameModes Mode { get; private set; }
    public GameStates Result { get; private set; }

    /// <summary>
    /// Creates an entry the first time a target appears, so any key is counted, unlike tower and
    /// magic lookups, which ignore cards not in the deck.
    /// </summary>
    Killing GetKilling( string key, Dictionary<string, Killing> dict )
    {
      Killing killing;
      if ( !dict.TryGetValue(key, out killing) )
      {
        killing = new Killing() {Target = key};
        dict.Add(key, killing);
      }
      return killing;
    }

    /// <summary>
    /// Returns null for cards not dealt at construction; callers then skip the update.
    /// </summary>
    TowerCardUsage GetTowerCardUsage(string key)
    {
      TowerCardUsage usage;
      if (_towers.TryGetValue(key, out usage))
      {
        return usage;
      }
      return null;
    }

    MagicCardUsage GetMagicCardUsage(string key)
    {
      MagicCardUsage usage;
      if (_magic.TryGetValue(key, out usage))
      {
        return usage;
      }
      return null;
    }

    /// <summary>
    /// Snapshots the remaining values and adds the running stretch, truncated to whole seconds,
    /// e.g. 3.7s adds 3. It must alternate with Resume: a second Pause without Resume adds the time
    /// since the last Resume again.
    /// </summary>
    public void Pause( float prime, float life, float sellPool )
    {
      if ( _isOver )
        return;
      _leftPrime = new SecureFloat( prime );
      _leftLife = new SecureFloat( life );
      _sellPool = new SecureFloat( Mathf.Abs( sellPool ) );
      _duration += (int)(UnityEngine.Time.realtimeSinceStartup - _timer );
    }

    public void Resume()
    {
      if ( _isOver )
        return;
      _timer = UnityEngine.Time.realtimeSinceStartup;
    }

    public void AddWave()
    {
      // Not guarded by _isOver, so waves still count after Over.
      _wavesCount = new SecureInt32( _wavesCount.Value + 1 );
    }

    public void SetWaves( int waves )
    {
      _wavesCount = new SecureInt32( waves );
    }

    public void BuildTower(string key)
    {
      if(_isOver)
        return;
      TowerCardUsage towerUsage = GetTowerCardUsage(key);
      if(towerUsage != null)
      {
        towerUsage.Builds++;
      }
    }

    /// <summary>
    /// Upgrade levels other than 1 and 2 are ignored.
    /// </summary>
    public void UpgradeTower(string key, int upLevel)
    {
      if(_isOver)
        return;
      TowerCardUsage towerUsage = GetTowerCardUsage(key);
      if (towerUsage != null)
      {
        if( upLevel == 1 )
        {
          towerUsage.Up1Count++;
        }
        else if( upLevel == 2 )
        {
          towerUsage.Up2Count++;
        }
      }
    }

    public void SellTower(string key)
    {
      if(_isOver)
        return;
      TowerCardUsage towerUsage = GetTowerCardUsage(key);
      if (towerUsage != null)
        towerUsage.Sales++;
    }

    public void TowerDamage(string key, float damage)
    {
      if(_isOver)
        return;
      TowerCardUsage towerUsage = GetTowerCardUsage(key);
      if (towerUsage != null)
        towerUsage.Damage += Mathf.Abs( damage*10 );
    }

    public void ApplyMagic(string key)
    {
      if(_isOver)
        return;
      MagicCardUsage magicUsage = GetMagicCardUsage(key);
      if(magicUsage != null)
        magicUsage.Uses++;
    }

    public void MagicDamage(string key, float damage)
    {
      if(_isOver)
        return;
      MagicCardUsage magicUsage = GetMagicCardUsage(key);
      if(magicUsage != null)
        magicUsage.Damage += Mathf.Abs(damage*10);
    }

    public void CreepKilled( string key )
    {
      if ( _isOver )
        return;
      Killing killing = GetKilling( key, _creepKillings );
      killing.Kills++;
    }

    public void CreepDamage( string key, float damage )
    {
      if ( _isOver )
        return;
      Killing killing = GetKilling( key, _creepKillings );
      // Scaled by 10 but not made absolute, so negative damage lowers the total.
      killing.Damage += damage*10;
    }

    public void TotemDamage(string key, float damage)
    {
      if (_isOver)
        return;
      Killing killing = GetKilling(key, _totemKillings);
      killing.Damage += damage * 10;
    }

    public void TotemKilled(string key)
    {
      if (_isOver)
        return;
      Killing killing = GetKilling(key, _totemKillings);
      killing.Kills++;
    }

    public void Provocation()
    {
      if ( _isOver )
        return;
      _provocations = new SecureInt32( _provocations.Value + 1 );
    }

    /// <summary>
    /// Only the first call counts. It adds time since the last Resume, so calling it while paused
    /// adds that paused-from stretch a second time.
    /// </summary>
    public void Over( GameStates result, float prime, float life, float sellPool )
    {
      if ( _isOver )
        return;
      _leftPrime = new SecureFloat( prime );
      _leftLife = new SecureFloat( life );
      _sellPool = new SecureFloat( Mathf.Abs( sellPool ) );
      _duration += (int)(UnityEngine.Time.realtimeSinceStartup - _timer );
      Result = result;
      _isOver = true;
    }

    /// <summary>
    /// Can be called before Over. Float values are truncated to int, e.g. life 7.9 becomes 7. The
    /// arrays hold clones, so later changes to the session do not alter the action.
    /// </summary>
    public SessionAction CreateSessionAction()
    {
      SessionAction action = new SessionAction();
      action.LevelKey = LevelKey;
      action.Mode = Mode;
      action.Result = Result;
      action.Duration = _duration;
      action.Life = (int)_leftLife.Value;
      action.Prime = (int)_leftPrime.Value;
      action.SellPool = (int)_sellPool.Value;
      action.Provocations = _provocations.Value;
      action.WavesCount = _wavesCount.Value;
      action.Towers = _towers.Values.Select(tu => tu.Clone() as TowerCardUsage).ToArray();
      action.Magic = _magic.Values.Select( mu => mu.Clone() as MagicCardUsage).ToArray();
      action.Creeps = _creepKillings.Values.Select(k => k.Clone() as Killing).ToArray();
      action.Totems = _totemKillings.Values.Select(k => k.Clone() as Killing).ToArray();
      return action;
    }
  }
}
