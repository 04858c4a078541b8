/*
 * Turns game events into achievement progress on the current profile, and pays out rewards for
 * achievements that complete. The entry points describe each event as an array of
 * AchievePrereqCheck values (level, mode, card or tower ID, tier, counts). They pass a number to
 * SetAchieveValue, which completes an achieve when that one value reaches its target, or to
 * AddAchieveValue, which builds up progress across calls. Both helpers filter candidates through
 * CheckAchieve and collect newly completed achieves in a shared list. SetAchieveReward then
 * credits gold, silver and experience, raises ProfileParts flags telling the caller which profile
 * parts changed, and reports the completions. ForecastAchieves runs the same matching on a session
 * without changing anything, to predict the progress each achieve would reach.
 */
namespace com.fenbenix.td.logic
{
  using com.fenbenix.td.achieve;
  using com.fenbenix.td.core;
  using com.fenbenix.td.model;
  using com.fenbenix.td.statistics;
  using com.fenbenix.td.transaction;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;

  public static class AchieveHelper
  {
    /// <summary>
    /// When true, SetAchieveReward queues AchieveGainedParam records in AchieveStatistics instead
    /// of sending them through ProfileManager.SendStatistics. When false, records are sent right
    /// away, or not produced at all if the sync manager is missing or cannot send.
    /// </summary>
    public static bool CollectStatistics  { get; set; }

    /// <summary>
    /// Holds gained-achieve records in completion order while CollectStatistics is true; within
    /// this class only SetAchieveReward enqueues into it. The setter is private, so the queue made
    /// by the static constructor is the only one.
    /// </summary>
    public static Queue<AchieveGainedParam> AchieveStatistics  { get; private set; }

    static AchieveHelper()
    {
      // Created in the static constructor so the queue is non-null before any member of the class
      // runs.
      AchieveStatistics = new Queue<AchieveGainedParam>();
    }

    /// <summary>
    /// Completes GainLevel achieves for every level crossed between oldLevel and newLevel, then
    /// grants their rewards. Nothing happens when newLevel is not above oldLevel.
    /// </summary>
    public static void CheckLevelUpAchieves(int oldLevel, int newLevel, ref ProfileParts parts)
    {
      if (oldLevel < newLevel)
      {
        List<Achieve> newAchieves = new List<Achieve>();
        bool changed = false;
        // Starts one past oldLevel so the old level is not checked again; for oldLevel 4 and
        // newLevel 7 it checks 5, 6 and 7. Each step passes i both as the value and as the ID
        // check, so an achieve tied to level 6 can complete even when several levels are gained at
        // once.
        for (int i = oldLevel + 1; i <= newLevel; i++)
        {
          // SetAchieveValue skips completed achieves, so an achieve met at level 5 is not added
          // again for levels 6 and 7 and is rewarded only once.
          changed |= SetAchieveValue(AchieveCategories.GainLevel, i, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.ID, i) });
        }
        if (changed)
        {
          // Only the Achieves flag is raised here; SetAchieveReward adds further flags for the
          // rewards it grants.
          parts |= ProfileParts.Achieves;
        }
        SetAchieveReward(newAchieves, ref parts);
      }
    }

    /// <summary>
    /// Re-checks GainCards achieves for each of the four rarities in turn. The flags gathered in
    /// the local parts are not passed back to the caller, though rewards are still applied to the
    /// profile.
    /// </summary>
    public static void CheckGetCardAchieves()
    {
      ProfileParts parts = ProfileParts.None;
      CheckGetCardAchieves(CardRarity.Normal, ref parts);
      CheckGetCardAchieves(CardRarity.Rarity, ref parts);
      CheckGetCardAchieves(CardRarity.Unique, ref parts);
      CheckGetCardAchieves(CardRarity.Legendary, ref parts);
    }

    /// <summary>
    /// Same as the parameterless overload but for one rarity; the resulting flags stay local here
    /// too.
    /// </summary>
    public static void CheckGetCardAchieves(CardRarity rarity)
    {
      ProfileParts parts = ProfileParts.None;
      CheckGetCardAchieves(rarity, ref parts);
    }

    /// <summary>
    /// Counts distinct card keys of the given rarity in the collection, limited to Tower and
    /// Magic. Duplicate copies of one card count once.
    /// </summary>
    public static void CheckGetCardAchieves(CardRarity rarity, ref ProfileParts parts)
    {
      List<Achieve> newAchieves = new List<Achieve>();
      int distinctCards = ProfileManager.Instance.Profile.CurrentCollection.Values
        .Where<Card>(c => c.Params.Rarity == rarity && (c.Params.Category == CardCategories.Tower || c.Params.Category == CardCategories.Magic))
        .Select<Card, Cards>(c => c.Key)
        .Distinct<Cards>()
        .Count<Cards>();
      // The distinct count is compared with each GainCards target, and the rarity is passed by its
      // enum name to match a GainedCardRarity prereq. Example: 12 distinct cards against a target
      // of 10 completes the achieve with Progress 10.
      bool changed = SetAchieveValue(AchieveCategories.GainCards, distinctCards, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.GainedCardRarity, rarity.ToString()) });
      if (changed)
      {
        parts |= ProfileParts.Achieves;
      }
      SetAchieveReward(newAchieves, ref parts);
    }

    /// <summary>
    /// Predicts, without changing the profile, the progress each uncompleted achieve of the
    /// session's level and mode would reach after this session. Most branches first try a category
    /// total and, if that yields nothing, each tower, creep, totem or spell in turn. The first
    /// forecast found is recorded, so each achieve contributes at most one AchieveStatus.
    /// Categories not handled here produce no entry, and the result is empty when nothing would
    /// change.
    /// </summary>
    public static AchieveStatus[] ForecastAchieves(SessionAction action)
    {
      int? forecast;
      List<AchieveStatus> statuses = new List<AchieveStatus>();
      // Candidates come from GetAchievesInLevel for this level key and mode, whereas the update
      // helpers used by CheckAchieves search every achieve of a category.
      foreach (Achieve achieve in ProfileManager.Instance.Profile.GetAchievesInLevel(ProfileManager.Instance.Profile.GetLevelStatistic(action.LevelKey, action.Mode)))
      {
        if (achieve.Completed)
        {
          continue;
        }
        AchieveCategories category = achieve.Params.AchieveSL.category;
        if (category == AchieveCategories.ForceWave)
        {
          // Provocations are checked with the per-session marker, but ForecastAchieve still adds
          // the count to the achieve's stored Progress.
          forecast = ForecastAchieve(achieve, action.Provocations, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
          if (forecast.HasValue)
          {
            statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
          }
        }
        else if (category == AchieveCategories.BuildTower)
        {
          int builds = 0;
          for (int i = 0; i < action.Towers.Count<TowerCardUsage>(); i++)
          {
            builds += action.Towers[i].Builds;
          }
          // The total carries no ID check, so it can match only achieves without an ID prereq. If
          // none applies, the loop below retries each tower with its card key so that an ID-bound
          // achieve can match.
          forecast = ForecastAchieve(achieve, builds, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, builds) });
          if (forecast.HasValue)
          {
            statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
          }
          else
          {
            foreach (TowerCardUsage tower in action.Towers)
            {
              forecast = ForecastAchieve(achieve, tower.Builds, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, tower.CardKey.ToString()), new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, tower.Builds) });
              if (forecast.HasValue)
              {
                statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
                break;
              }
            }
          }
        }
        else if (category == AchieveCategories.WinLevelBuildTower)
        {
          // Only achieves bound to a specific tower by a non-empty ID prereq can be forecast here;
          // any other is skipped.
          AchievePrereqSL prereq = achieve.Params.AchieveSL.GetPrereq(AchievePrereqCategories.ID);
          if (prereq == null || string.IsNullOrEmpty(prereq.val))
          {
            continue;
          }
          // If that tower was not used in the session, a usage with only CardKey set is built so
          // the forecast still runs with that ID. Enum.Parse throws ArgumentException when the ID
          // text is not a Cards name.
          TowerCardUsage tower = action.Towers.FirstOrDefault<TowerCardUsage>(t => t.CardKey.ToString() == prereq.val);
          if (tower == null)
          {
            tower = new TowerCardUsage { CardKey = (Cards) Enum.Parse(typeof(Cards), prereq.val) };
          }
          // Value 1 stands for one winning session; the TowersBuildCount check carries the tower's
          // build count so that a prereq on it decides whether the win counts.
          forecast = ForecastAchieve(achieve, 1, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, tower.CardKey.ToString()), new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, tower.Builds) });
          if (forecast.HasValue)
          {
            statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
          }
        }
        else if (category == AchieveCategories.KillCreep)
        {
          // Creep kills are summed over all targets for the total; the fallback loop passes each
          // Killing.Target as the ID.
          int kills = 0;
          for (int i = 0; i < action.Creeps.Count<Killing>(); i++)
          {
            kills += action.Creeps[i].Kills;
          }
          forecast = ForecastAchieve(achieve, kills, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
          if (forecast.HasValue)
          {
            statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
          }
          else
          {
            foreach (Killing killing in action.Creeps)
            {
              forecast = ForecastAchieve(achieve, killing.Kills, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, killing.Target) });
              if (forecast.HasValue)
              {
                statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
                break;
              }
            }
          }
        }
        else if (category == AchieveCategories.KillTotem)
        {
          // Totems follow the same total-then-per-target pattern as creeps.
          int kills = 0;
          for (int i = 0; i < action.Totems.Count<Killing>(); i++)
          {
            kills += action.Totems[i].Kills;
          }
          forecast = ForecastAchieve(achieve, kills, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
          if (forecast.HasValue)
          {
            statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
          }
          else
          {
            foreach (Killing killing in action.Totems)
            {
              forecast = ForecastAchieve(achieve, killing.Kills, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, killing.Target) });
              if (forecast.HasValue)
              {
                statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
                break;
              }
            }
          }
        }
        else if (category == AchieveCategories.DealMagicDamage)
        {
          int damage = 0;
          for (int i = 0; i < action.Magic.Count<MagicCardUsage>(); i++)
          {
            // Each spell's damage is truncated to int before it is added, so 2.6 and 3.7 sum to 5
            // here, while CheckAchieves sums the floats first and forecasts against a total of 6.
            damage += (int) action.Magic[i].Damage;
          }
          forecast = ForecastAchieve(achieve, damage, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
          if (forecast.HasValue)
          {
            statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
          }
          else
          {
            foreach (MagicCardUsage magic in action.Magic)
            {
              forecast = ForecastAchieve(achieve, (int) magic.Damage, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, magic.CardKey.ToString()) });
              if (forecast.HasValue)
              {
                statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
                break;
              }
            }
          }
        }
        else if (category == AchieveCategories.SellTower)
        {
          int sales = 0;
          for (int i = 0; i < action.Towers.Count<TowerCardUsage>(); i++)
          {
            sales += action.Towers[i].Sales;
          }
          forecast = ForecastAchieve(achieve, sales, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, sales) });
          if (forecast.HasValue)
          {
            statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
          }
          else
          {
            foreach (TowerCardUsage tower in action.Towers)
            {
              forecast = ForecastAchieve(achieve, tower.Sales, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, tower.CardKey.ToString()), new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, tower.Sales) });
              if (forecast.HasValue)
              {
                statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
                break;
              }
            }
          }
        }
        else if (category == AchieveCategories.UpgradeTower)
        {
          // Up1Count values are paired with Tier 2 and Up2Count values with Tier 3 throughout this
          // class.
          int up1 = 0;
          for (int i = 0; i < action.Towers.Count<TowerCardUsage>(); i++)
          {
            up1 += action.Towers[i].Up1Count;
          }
          int up2 = 0;
          for (int i = 0; i < action.Towers.Count<TowerCardUsage>(); i++)
          {
            up2 += action.Towers[i].Up2Count;
          }
          // Tries, in order, the combined count with no tier, the Up1 total with Tier 2, the Up2
          // total with Tier 3, and then each tower. Each continue moves to the next achieve as
          // soon as one forecast is found.
          forecast = ForecastAchieve(achieve, up1 + up2, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
          if (forecast.HasValue)
          {
            statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
            continue;
          }
          forecast = ForecastAchieve(achieve, up1, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.Tier, 2) });
          if (forecast.HasValue)
          {
            statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
            continue;
          }
          forecast = ForecastAchieve(achieve, up2, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.Tier, 3) });
          if (forecast.HasValue)
          {
            statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
            continue;
          }
          // For each tower, Tier 2 with Up1Count is tried before Tier 3 with Up2Count, and the
          // first hit ends the loop.
          foreach (TowerCardUsage tower in action.Towers)
          {
            forecast = ForecastAchieve(achieve, tower.Up1Count, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.Tier, 2), new AchievePrereqCheck(AchievePrereqCategories.ID, tower.CardKey.ToString()) });
            if (forecast.HasValue)
            {
              statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
              break;
            }
            forecast = ForecastAchieve(achieve, tower.Up2Count, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.Tier, 3), new AchievePrereqCheck(AchievePrereqCategories.ID, tower.CardKey.ToString()) });
            if (forecast.HasValue)
            {
              statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
              break;
            }
          }
        }
        else if (category == AchieveCategories.WinLevelWithoutUpgrades)
        {
          // The achieve is forecast only when no tower was upgraded at all; any upgrade leaves it
          // out of the result.
          int upgrades = 0;
          foreach (TowerCardUsage tower in action.Towers)
          {
            upgrades += tower.Up1Count + tower.Up2Count;
          }
          if (upgrades == 0)
          {
            forecast = ForecastAchieve(achieve, 1, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
            if (forecast.HasValue)
            {
              statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
            }
          }
        }
        else if (category == AchieveCategories.UseMagic)
        {
          int uses = 0;
          for (int i = 0; i < action.Magic.Count<MagicCardUsage>(); i++)
          {
            uses += action.Magic[i].Uses;
          }
          forecast = ForecastAchieve(achieve, uses, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
          if (forecast.HasValue)
          {
            statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
          }
          else
          {
            foreach (MagicCardUsage magic in action.Magic)
            {
              forecast = ForecastAchieve(achieve, magic.Uses, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, magic.CardKey.ToString()) });
              if (forecast.HasValue)
              {
                statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
                break;
              }
            }
          }
        }
        else if (category == AchieveCategories.WinLevel)
        {
          // Only spells used and towers built at least once add their keys and counts, so unused
          // cards never appear in the used-ID lists.
          List<string> magicKeys = new List<string>();
          int magicUses = 0;
          foreach (MagicCardUsage magic in action.Magic)
          {
            if (magic.Uses != 0)
            {
              magicKeys.Add(magic.CardKey.ToString());
              magicUses += magic.Uses;
            }
          }
          List<string> towerKeys = new List<string>();
          int towerBuilds = 0;
          foreach (TowerCardUsage tower in action.Towers)
          {
            if (tower.Builds != 0)
            {
              towerKeys.Add(tower.CardKey.ToString());
              towerBuilds += tower.Builds;
            }
          }
          // Stars are passed as 0 here, whereas CheckAchieves passes the real star result. Prime
          // left is Prime minus SellPool.
          forecast = ForecastAchieve(achieve, 1, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.SessionStars, 0), new AchievePrereqCheck(AchievePrereqCategories.SessionPrimeLeft, action.Prime - action.SellPool), new AchievePrereqCheck(AchievePrereqCategories.SessionHealthLeft, action.Life), new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, towerBuilds), new AchievePrereqCheck(AchievePrereqCategories.MagicUsedCount, magicUses), new AchievePrereqCheck(AchievePrereqCategories.TowerUsedId, towerKeys), new AchievePrereqCheck(AchievePrereqCategories.MagicUsedId, magicKeys) });
          if (forecast.HasValue)
          {
            statuses.Add(new AchieveStatus(achieve.Key, forecast.Value));
          }
        }
      }
      return statuses.ToArray();
    }

    /// <summary>
    /// Applies a finished session to achievements: it adds to cumulative global progress and
    /// completes single-session achieves for each statistic, then rewards everything completed
    /// during the call. The stars value feeds only the WinLevel checks. Because both update helpers
    /// skip achieves already marked completed, an achieve enters newAchieves at most once per call,
    /// even when several checks below could match it.
    /// </summary>
    public static void CheckAchieves(SessionAction action, int stars, ref ProfileParts parts)
    {
      List<Achieve> newAchieves = new List<Achieve>();
      bool changed = false;
      // ToList copies the towers into a new list, so the placeholders added below never touch
      // action.Towers.
      List<TowerCardUsage> towers = action.Towers.ToList<TowerCardUsage>();
      // Adds a usage with only CardKey set for every uncompleted WinLevelBuildTower achieve in
      // this level whose tower was not used. The build loop below then still runs the
      // WinLevelBuildTower check with that tower's ID.
      foreach (Achieve achieve in ProfileManager.Instance.Profile.GetAchievesInLevel(ProfileManager.Instance.Profile.GetLevelStatistic(action.LevelKey, action.Mode)))
      {
        if (achieve.Completed || achieve.Params.AchieveSL.category != AchieveCategories.WinLevelBuildTower)
        {
          continue;
        }
        AchievePrereqSL prereq = achieve.Params.AchieveSL.GetPrereq(AchievePrereqCategories.ID);
        if (prereq == null || string.IsNullOrEmpty(prereq.val))
        {
          continue;
        }
        if (!towers.Any<TowerCardUsage>(t => t.CardKey.ToString() == prereq.val))
        {
          towers.Add(new TowerCardUsage { CardKey = (Cards) Enum.Parse(typeof(Cards), prereq.val) });
        }
      }

      // Provocations feed a cumulative global count and then a single-session comparison. An
      // achieve completed by the first call is skipped by the second.
      if (action.Provocations > 0)
      {
        changed |= AddAchieveValue(AchieveCategories.ForceWave, action.Provocations, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
        changed |= SetAchieveValue(AchieveCategories.ForceWave, action.Provocations, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
      }

      // builds accumulates only non-zero build counts, but the per-session BuildTower and
      // WinLevelBuildTower checks run for every entry in towers, placeholders included.
      int builds = 0;
      foreach (TowerCardUsage usage in towers)
      {
        changed |= SetAchieveValue(AchieveCategories.BuildTower, usage.Builds, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()), new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, usage.Builds) });
        // WinLevelBuildTower uses value 1, so a matching achieve with target 1 completes; its
        // TowersBuildCount check carries the tower's actual builds.
        changed |= SetAchieveValue(AchieveCategories.WinLevelBuildTower, 1, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()), new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, usage.Builds) });
        if (usage.Builds != 0)
        {
          builds += usage.Builds;
          changed |= AddAchieveValue(AchieveCategories.BuildTower, usage.Builds, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()), new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, usage.Builds) });
        }
      }
      // The total with no ID check runs after the per-tower checks and is skipped when nothing was
      // built.
      if (builds > 0)
      {
        changed |= SetAchieveValue(AchieveCategories.BuildTower, builds, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, builds) });
      }

      // Each target with kills gets a global add and a per-session set keyed by the target, then
      // the summed kills get a per-session set with no ID. Targets with zero kills are skipped
      // entirely.
      int creepKills = 0;
      foreach (Killing killing in action.Creeps)
      {
        if (killing.Kills == 0)
        {
          continue;
        }
        creepKills += killing.Kills;
        changed |= AddAchieveValue(AchieveCategories.KillCreep, killing.Kills, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, killing.Target) });
        changed |= SetAchieveValue(AchieveCategories.KillCreep, killing.Kills, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, killing.Target) });
      }
      if (creepKills > 0)
      {
        changed |= SetAchieveValue(AchieveCategories.KillCreep, creepKills, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
      }

      // Totem kills follow exactly the same pattern as creep kills.
      int totemKills = 0;
      foreach (Killing killing in action.Totems)
      {
        if (killing.Kills == 0)
        {
          continue;
        }
        totemKills += killing.Kills;
        changed |= AddAchieveValue(AchieveCategories.KillTotem, killing.Kills, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, killing.Target) });
        changed |= SetAchieveValue(AchieveCategories.KillTotem, killing.Kills, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, killing.Target) });
      }
      if (totemKills > 0)
      {
        changed |= SetAchieveValue(AchieveCategories.KillTotem, totemKills, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
      }

      // damage stays a float while summing; each spell is truncated on its own and the total only
      // once. Example: 2.6 and 3.7 give per-spell values 2 and 3 and a total of 6. A spell dealing
      // between 0 and 1 passes the zero check but reports 0 to its own checks.
      float damage = 0f;
      foreach (MagicCardUsage magic in action.Magic)
      {
        if (magic.Damage == 0f)
        {
          continue;
        }
        damage += magic.Damage;
        changed |= AddAchieveValue(AchieveCategories.DealMagicDamage, (int) magic.Damage, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, magic.CardKey.ToString()) });
        changed |= SetAchieveValue(AchieveCategories.DealMagicDamage, (int) magic.Damage, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, magic.CardKey.ToString()) });
      }
      if (damage > 0f)
      {
        changed |= SetAchieveValue(AchieveCategories.DealMagicDamage, (int) damage, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
      }

      // Sales use the copied towers list; towers with no sales are skipped before any check.
      int sales = 0;
      foreach (TowerCardUsage usage in towers)
      {
        if (usage.Sales == 0)
        {
          continue;
        }
        sales += usage.Sales;
        changed |= AddAchieveValue(AchieveCategories.SellTower, usage.Sales, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()) });
        changed |= SetAchieveValue(AchieveCategories.SellTower, usage.Sales, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()) });
      }
      if (sales > 0)
      {
        changed |= SetAchieveValue(AchieveCategories.SellTower, sales, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
      }

      // Upgrades are summed over all towers, and per-tower checks run only for non-zero counts.
      // Example: towers with (Up1 2, Up2 1) and (Up1 1, Up2 0) give up1 3 for Tier 2, up2 1 for
      // Tier 3, and 4 checked without a tier.
      int up1 = 0;
      int up2 = 0;
      foreach (TowerCardUsage usage in towers)
      {
        up1 += usage.Up1Count;
        up2 += usage.Up2Count;
        if (usage.Up1Count > 0)
        {
          changed |= AddAchieveValue(AchieveCategories.UpgradeTower, usage.Up1Count, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.Tier, 2), new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()) });
          changed |= SetAchieveValue(AchieveCategories.UpgradeTower, usage.Up1Count, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.Tier, 2), new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()) });
        }
        if (usage.Up2Count > 0)
        {
          changed |= AddAchieveValue(AchieveCategories.UpgradeTower, usage.Up2Count, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.Tier, 3), new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()) });
          changed |= SetAchieveValue(AchieveCategories.UpgradeTower, usage.Up2Count, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.Tier, 3), new AchievePrereqCheck(AchievePrereqCategories.ID, usage.CardKey.ToString()) });
        }
      }
      if (up1 > 0)
      {
        changed |= SetAchieveValue(AchieveCategories.UpgradeTower, up1, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.Tier, 2) });
      }
      if (up2 > 0)
      {
        changed |= SetAchieveValue(AchieveCategories.UpgradeTower, up2, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.Tier, 3) });
      }
      if (up1 + up2 > 0)
      {
        changed |= SetAchieveValue(AchieveCategories.UpgradeTower, up1 + up2, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
      }
      else
      {
        // Reached only when no tower was upgraded; WinLevelWithoutUpgrades gets one global
        // increment and a per-session completion check.
        changed |= AddAchieveValue(AchieveCategories.WinLevelWithoutUpgrades, 1, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
        changed |= SetAchieveValue(AchieveCategories.WinLevelWithoutUpgrades, 1, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
      }

      // Waves are checked with only the global and mode markers and no level, so an achieve with a
      // Level prereq finds no matching check and never progresses here. This runs even when
      // WavesCount is 0; AddAchieveValue then changes nothing unless Progress already reaches the
      // target.
      changed |= AddAchieveValue(AchieveCategories.KillWaves, action.WavesCount, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });

      int magicUses = 0;
      foreach (MagicCardUsage magic in action.Magic)
      {
        if (magic.Uses == 0)
        {
          continue;
        }
        magicUses += magic.Uses;
        changed |= AddAchieveValue(AchieveCategories.UseMagic, magic.Uses, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, magic.CardKey.ToString()) });
        changed |= SetAchieveValue(AchieveCategories.UseMagic, magic.Uses, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.ID, magic.CardKey.ToString()) });
      }
      if (magicUses > 0)
      {
        changed |= SetAchieveValue(AchieveCategories.UseMagic, magicUses, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()) });
      }

      // Rebuilds the used-spell count together with the keys of spells used at least once, for the
      // WinLevel checks.
      List<string> magicIds = new List<string>();
      magicUses = 0;
      foreach (MagicCardUsage magic in action.Magic)
      {
        if (magic.Uses != 0)
        {
          magicIds.Add(magic.CardKey.ToString());
          magicUses += magic.Uses;
        }
      }

      List<string> towerIds = new List<string>();
      // builds is reset and recounted over towers with non-zero builds, this time also collecting
      // their keys for the TowerUsedId check.
      builds = 0;
      foreach (TowerCardUsage usage in towers)
      {
        if (usage.Builds != 0)
        {
          towerIds.Add(usage.CardKey.ToString());
          builds += usage.Builds;
        }
      }

      // Maps the mode to a group name for the SessionModeExpansion check. A mode matching none of
      // the four predicates leaves it as string.Empty.
      string modeGroup = string.Empty;
      if (action.Mode.IsHard())
      {
        modeGroup = "Hard";
      }
      else if (action.Mode.IsNormal())
      {
        modeGroup = "Normal";
      }
      else if (action.Mode.IsRandom())
      {
        modeGroup = "Random";
      }
      else if (action.Mode.IsSurvival())
      {
        modeGroup = "Survival";
      }

      // WinLevel is checked twice with the same session data: once cumulatively, adding one win,
      // and once per session. Both compare stars, prime left, health left, build and spell counts,
      // and the used tower and spell keys.
      changed |= AddAchieveValue(AchieveCategories.WinLevel, 1, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionGlobal, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.SessionModeExpansion, modeGroup), new AchievePrereqCheck(AchievePrereqCategories.SessionStars, stars), new AchievePrereqCheck(AchievePrereqCategories.SessionPrimeLeft, action.Prime - action.SellPool), new AchievePrereqCheck(AchievePrereqCategories.SessionHealthLeft, action.Life), new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, builds), new AchievePrereqCheck(AchievePrereqCategories.MagicUsedCount, magicUses), new AchievePrereqCheck(AchievePrereqCategories.TowerUsedId, towerIds), new AchievePrereqCheck(AchievePrereqCategories.MagicUsedId, magicIds) });
      changed |= SetAchieveValue(AchieveCategories.WinLevel, 1, newAchieves, new AchievePrereqCheck[] { new AchievePrereqCheck(AchievePrereqCategories.ActionPerSession, 1), new AchievePrereqCheck(AchievePrereqCategories.Level, action.LevelKey), new AchievePrereqCheck(AchievePrereqCategories.SessionMode, action.Mode.ToString()), new AchievePrereqCheck(AchievePrereqCategories.SessionModeExpansion, modeGroup), new AchievePrereqCheck(AchievePrereqCategories.SessionStars, stars), new AchievePrereqCheck(AchievePrereqCategories.SessionPrimeLeft, action.Prime - action.SellPool), new AchievePrereqCheck(AchievePrereqCategories.SessionHealthLeft, action.Life), new AchievePrereqCheck(AchievePrereqCategories.TowersBuildCount, builds), new AchievePrereqCheck(AchievePrereqCategories.MagicUsedCount, magicUses), new AchievePrereqCheck(AchievePrereqCategories.TowerUsedId, towerIds), new AchievePrereqCheck(AchievePrereqCategories.MagicUsedId, magicIds) });
      if (changed)
      {
        parts |= ProfileParts.Achieves;
      }
      // Rewards are paid after every check, so one call grants the combined rewards of all
      // achieves completed here, tagged with this level and mode.
      SetAchieveReward(newAchieves, action.LevelKey, action.Mode, ref parts);
    }

    /// <summary>
    /// Used for level-up and card achieves, which have no level context; their records carry an
    /// empty level key and Normal mode.
    /// </summary>
    private static void SetAchieveReward(List<Achieve> newAchieves, ref ProfileParts parts)
    {
      SetAchieveReward(newAchieves, string.Empty, GameModes.Normal, ref parts);
    }

    /// <summary>
    /// Does nothing for an empty list. Otherwise it sums gold, silver and experience over the new
    /// achieves and reports each one when a StatisticManager exists. It then applies the totals to
    /// the profile and records or sends one AchieveGainedParam naming every achieve in the batch.
    /// </summary>
    private static void SetAchieveReward(IList<Achieve> newAchieves, string levelKey, GameModes mode, ref ProfileParts parts)
    {
      if (newAchieves.Count <= 0)
      {
        return;
      }
      int gold = 0;
      int silver = 0;
      int xp = 0;
      foreach (Achieve achieve in newAchieves)
      {
        AchieveSL achieveSL = achieve.Params.AchieveSL;
        gold += achieveSL.rewardGold;
        silver += achieveSL.rewardSilver;
        xp += achieveSL.rewardXP;
        if (StatisticManager.Exists)
        {
          Dictionary<string, string> dictionary = StatisticManager.GetProgressLevelDictionary();
          // The dictionary stores the experience and silver rewards under their own keys, and maps
          // "stars" to the gold reward.
          dictionary["exp"] = achieveSL.rewardXP.ToString();
          dictionary["stars"] = achieveSL.rewardGold.ToString();
          dictionary["silver"] = achieveSL.rewardSilver.ToString();
          dictionary["achievement_full_name"] = achieve.Key;
          // Spaces become underscores and the label is cut to at most 32 characters. A
          // 40-character key keeps only its first 32, while a 10-character key stays whole.
          string eventLabel = achieve.Key.Replace(' ', '_');
          eventLabel = eventLabel.Substring(0, Math.Min(32, eventLabel.Length));
          StatisticManager.ForceInstance.SendCustomEvent("achievement", "Progress", "Achievement", eventLabel, "1", ProfileManager.Instance.Profile.Level.ToString(), dictionary);
        }
      }
      if (gold > 0)
      {
        // The gold total is submitted as an "earnstars" statistic, then added to the profile, and
        // the Main flag marks the change.
        KongregateManager.SubmitStatistics("earnstars", gold);
        ProfileManager.Instance.Profile.Gold += gold;
        parts |= ProfileParts.Main;
      }
      if (silver > 0)
      {
        ProfileManager.Instance.Profile.Silver += silver;
        parts |= ProfileParts.Main;
      }
      if (xp > 0)
      {
        // Experience goes through ProfileHelper.AddExp with the source "Achieve"; since it
        // receives parts by reference, it may raise further flags.
        ProfileHelper.AddExp(xp, ProfileManager.Instance.Profile, "Achieve", ref parts);
      }
      // The queued record and the sent record are built the same way. Queueing takes precedence,
      // and nothing is sent when SyncManager.Instance is null or cannot send statistics.
      if (CollectStatistics)
      {
        AchieveGainedParam param = new AchieveGainedParam();
        param.LevelKey = levelKey;
        param.Mode = mode;
        param.AchieveKeys = newAchieves.Select<Achieve, string>(a => a.Key).ToArray<string>();
        AchieveStatistics.Enqueue(param);
      }
      else if ((SyncManager.Instance != null) && SyncManager.Instance.CanSendStatistics)
      {
        AchieveGainedParam param = new AchieveGainedParam();
        param.LevelKey = levelKey;
        param.Mode = mode;
        param.AchieveKeys = newAchieves.Select<Achieve, string>(a => a.Key).ToArray<string>();
        ProfileManager.Instance.SendStatistics(StatEventTypes.AchieveGained, param);
      }
    }

    /// <summary>
    /// Completes each uncompleted achieve of the category whose prereqs the checks meet and whose
    /// target this one value reaches. Progress is not accumulated, so a value below the target
    /// leaves the achieve unchanged. Example: with target 10, value 12 sets Progress 10 and
    /// Completed, while value 7 changes nothing. Returns true if any achieve completed and appends
    /// each one to newAchieves.
    /// </summary>
    private static bool SetAchieveValue(AchieveCategories category, int value, List<Achieve> newAchieves, params AchievePrereqCheck[] checkPrereqs)
    {
      bool changed = false;
      foreach (Achieve item in GetAchievesByCategory(category))
      {
        if (item.Completed)
        {
          continue;
        }
        if (CheckAchieve(item, checkPrereqs) && value >= item.Params.AchieveSL.targetCount)
        {
          // Progress is capped at the target rather than set to value.
          item.Progress = item.Params.AchieveSL.targetCount;
          item.Completed = true;
          // LastModify gets the current UTC time in Unix milliseconds.
          item.LastModify = DateTimeExtensions.ToUnixTimeMiliseonds(DateTime.UtcNow);
          changed = true;
          newAchieves.Add(item);
        }
      }
      return changed;
    }

    /// <summary>
    /// Resets Progress to 0 for uncompleted achieves of the category whose prereqs match, stamping
    /// LastModify. Completed achieves keep their progress.
    /// </summary>
    private static void SetAchieveToZero(AchieveCategories category, params AchievePrereqCheck[] checkPrereqs)
    {
      foreach (Achieve item in GetAchievesByCategory(category))
      {
        if (item.Completed)
        {
          continue;
        }
        if (CheckAchieve(item, checkPrereqs))
        {
          item.Progress = 0;
          item.LastModify = DateTimeExtensions.ToUnixTimeMiliseonds(DateTime.UtcNow);
        }
      }
    }

    /// <summary>
    /// Adds value to the stored progress of each uncompleted matching achieve and completes it once
    /// the sum reaches the target, capping Progress at the target. Example: target 10, Progress 8
    /// and value 5 give 13, so Progress becomes 10 and Completed. Progress 3 with value 5 gives 8
    /// and stays open. A value of 0 or less only matters when Progress plus value still reaches the
    /// target, which completes the achieve. Returns true when any achieve changed.
    /// </summary>
    private static bool AddAchieveValue(AchieveCategories category, int value, List<Achieve> newAchieves, params AchievePrereqCheck[] checkPrereqs)
    {
      bool changed = false;
      foreach (Achieve item in GetAchievesByCategory(category))
      {
        if (item.Completed)
        {
          continue;
        }
        if (!CheckAchieve(item, checkPrereqs))
        {
          continue;
        }
        if ((item.Progress + value) >= item.Params.AchieveSL.targetCount)
        {
          item.Progress = item.Params.AchieveSL.targetCount;
          item.Completed = true;
          item.LastModify = DateTimeExtensions.ToUnixTimeMiliseonds(DateTime.UtcNow);
          newAchieves.Add(item);
          changed = true;
        }
        else if (value > 0)
        {
          item.Progress += value;
          item.LastModify = DateTimeExtensions.ToUnixTimeMiliseonds(DateTime.UtcNow);
          changed = true;
        }
      }
      return changed;
    }

    /// <summary>
    /// Returns an empty array for a category the profile has no entry for, so callers loop zero
    /// times.
    /// </summary>
    private static Achieve[] GetAchievesByCategory(AchieveCategories category)
    {
      Achieve[] achieveArray;
      if (!ProfileManager.Instance.Profile.AchievesByCategory.TryGetValue(category, out achieveArray))
      {
        achieveArray = new Achieve[0];
      }
      return achieveArray;
    }

    /// <summary>
    /// Passes only when every prereq of the achieve is satisfied by at least one supplied check.
    /// Checks that no prereq looks at are ignored, and an achieve with no prereqs passes any call.
    /// </summary>
    private static bool CheckAchieve(Achieve achieve, params AchievePrereqCheck[] checkPrereqs)
    {
      foreach (AchievePrereqSL condition in achieve.Params.AchieveSL.prereqs)
      {
        bool matched = false;
        foreach (AchievePrereqCheck checkPrereq in checkPrereqs)
        {
          if (condition.Check(checkPrereq))
          {
            matched = true;
            break;
          }
          // A Not prereq rejects the achieve as soon as a check of its category fails
          // condition.Check, even if a later check would have satisfied it.
          if (condition.type == AchievePrereqTypes.Not && condition.category == checkPrereq.Category)
          {
            return false;
          }
        }
        // A prereq that no check satisfies fails the achieve, including one whose category was not
        // supplied at all.
        if (!matched)
        {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Read-only counterpart of AddAchieveValue. It returns the target when Progress plus value
    /// reaches it, and Progress plus value when value is positive. It returns null when the prereqs
    /// do not match or the value adds nothing. Example: target 10 and Progress 4 give 7 for value 3
    /// and 10 for value 6.
    /// </summary>
    private static int? ForecastAchieve(Achieve achieve, int value, params AchievePrereqCheck[] checkPrereqs)
    {
      if (CheckAchieve(achieve, checkPrereqs))
      {
        if ((achieve.Progress + value) >= achieve.Params.AchieveSL.targetCount)
        {
          return achieve.Params.AchieveSL.targetCount;
        }
        if (value > 0)
        {
          return achieve.Progress + value;
        }
      }
      return null;
    }
  }
}
