/*
 * Handles the end of an event-level session: it records the play on the level statistics, computes
 * silver, experience and score rewards, then saves and reports the profile. Process runs the ITask
 * steps synchronously. StartProcess captures the action, creates the result and locks profile
 * notifications. Do changes the profile and builds a save snapshot. Complete saves, syncs and
 * sends statistics, and unlocks notifications in a finally block. Callers that run it as a task
 * must call StartProcess, Do and Complete in that order, because Complete uses state left by Do
 * and is the only place the lock is released.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.appstore;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.logic
{
  /// <summary>
  /// Обработка завершения уровня крипикоша. 
  /// </summary>
  public class EventSessionOverActionProcessor : IActionProcessor, ITask
  {
    /// <summary>
    /// Null when the incoming action is not a SessionAction, which makes Do report error 101.
    /// </summary>
    private SessionAction _sessionAction;
    private SessionActionResult _result;
    /// <summary>
    /// Profile parts touched during Do; AddExp and TrySetEventLoot may widen it by ref, and
    /// Complete passes it to the save.
    /// </summary>
    private ProfileParts _parts;
    /// <summary>
    /// Set only for a Win or Lose result, so Complete syncs the profile only after such sessions.
    /// </summary>
    private bool _syncProfile;
    /// <summary>
    /// Serialized profile taken at the end of Do; Complete saves it when present and otherwise
    /// saves the current profile by parts.
    /// </summary>
    private Dictionary<string, string> _profileToSave;

    private TaskStatus _taskStatus = new TaskStatus { Status = TaskStates.ToDo };
    private LevelStatistic _ls;

    public EventSessionOverActionProcessor()
    {
    }

    public Exception Exception { get; private set; }

    /// <summary>
    /// Runs the whole task on the calling thread; the returned result holds either Return or Error.
    /// </summary>
    public object Process(ServerAction action)
    {
      ITask task = StartProcess(action);
      task.Do();
      task.Complete();
      return _result;
    }

    public object Return
    {
      get { return _result; }
    }

    public ITask StartProcess(ServerAction action)
    {
      _sessionAction = action as SessionAction;
      _result = new SessionActionResult { Type = action.Type };
      // Notifications stay locked until Complete's finally block, so a caller that never calls
      // Complete leaves them locked.
      ProfileManager.Instance.Profile.LockNotification();
      return this;
    }

    /// <summary>
    /// Base silver is the level's base money plus its per-wave bonus times waves, then adjusted by
    /// the silver talent. On a win, each saved life adds a configured percent of base, and exactly
    /// 20 lives adds a further configured percent. Example: base 100, bonus 10, 5 waves and no
    /// talent change give 150; at 2 percent per life with 10 lives the life bonus is
    /// 150*0.02*10=30, so total is 180.
    /// </summary>
    static public void CalcSilver(LevelStatistic ls, SessionReward reward, SessionAction sessionAction)
    {
      float baseSilver = ls.LevelSL.reward.rewardMoney.baseMoney + ls.LevelSL.reward.rewardMoney.bonus * sessionAction.WavesCount;

      float lifeBonus = 0;
      baseSilver = BaseTalent.Instance.ModFloatType(baseSilver, TalentsNameTypes.IncreaseSilverBonus, 0);

      if (sessionAction.Result == GameStates.Win)
      {
        // Config values are percentages, hence the 0.01 factor; the default "0" gives no life
        // bonus.
        float perLifeBonus = GlobalPreferences.ForceInstance.GetValue("survSilverBonus4SavedLife", "0").ToFloat();
        lifeBonus = baseSilver * (perLifeBonus * 0.01f) * sessionAction.Life;
        if (sessionAction.Life == 20)
        {
          lifeBonus += baseSilver * 0.01f * GlobalPreferences.ForceInstance.GetValue("survSilverBonus4SavesAllLifes", "0").ToFloat();
        }
      }

      reward.BaseSilver = (int)baseSilver;
      reward.LifeSilver = (int)lifeBonus;
      // BonusSilver repeats LifeSilver, and the total counts it only once.
      reward.BonusSilver = reward.LifeSilver;
      reward.TotalSilver = reward.BaseSilver + reward.LifeSilver;
    }

    /// <summary>
    /// Same base and life scheme as silver under experience keys, plus a money bonus on a win: when
    /// Prime minus SellPool is positive, it is multiplied by the configured per-unit value and then
    /// adjusted by the experience talent. Example: per-unit 0.5, Prime 300, SellPool 100 gives 100
    /// before the talent.
    /// </summary>
    static public void CalcExp(LevelStatistic ls, SessionReward reward, SessionAction sessionAction)
    {
      float baseExp = ls.LevelSL.reward.rewardXP.baseXP + ls.LevelSL.reward.rewardXP.bonus * sessionAction.WavesCount;

      float lifeBonus = 0;
      float moneyBonus = 0;

      baseExp = BaseTalent.Instance.ModFloatType(baseExp, TalentsNameTypes.IncreaseExpBonus, 0);

      if (sessionAction.Result == GameStates.Win)
      {
        float perLifeBonus = GlobalPreferences.ForceInstance.GetValue("survXpBonus4SavedLife", "0").ToFloat();
        lifeBonus = baseExp * (perLifeBonus * 0.01f) * sessionAction.Life;
        if (sessionAction.Life == 20)
        {
          lifeBonus += baseExp * 0.01f * GlobalPreferences.ForceInstance.GetValue("survXpBonus4SavesAllLifes", "0").ToFloat();
        }
        int money = sessionAction.Prime - sessionAction.SellPool;
        if (money > 0)
        {
          float perMoney = GlobalPreferences.ForceInstance.GetValue("survXpBonus4SavedMoney", "0").ToFloat();
          moneyBonus = perMoney * money;
          if (moneyBonus > 0)
            moneyBonus = BaseTalent.Instance.ModFloatType(moneyBonus, TalentsNameTypes.IncreaseExpBonus, 0);
        }
      }

      reward.BaseExp = (int)baseExp;
      reward.LifeExp = (int)lifeBonus;
      reward.BonusExp = (int)moneyBonus;
      reward.TotalExp = reward.BaseExp + reward.LifeExp + reward.BonusExp;
    }

    /// <summary>
    /// Score uses the experience base without the talent adjustment, adds life and money bonuses
    /// read from score keys, and scales both by survivalScoreCoef (default 3). Example: base 150
    /// with no bonuses gives BaseScore 450.
    /// </summary>
    static public void CalcScore(LevelStatistic ls, SessionReward reward, SessionAction sessionAction)
    {
      float baseExp = ls.LevelSL.reward.rewardXP.baseXP + ls.LevelSL.reward.rewardXP.bonus * sessionAction.WavesCount;

      float lifeBonus = 0;
      float moneyBonus = 0;

      if (sessionAction.Result == GameStates.Win)
      {
        float perLifeBonus = GlobalPreferences.ForceInstance.GetValue("survScoreBonus4SavedLife", "0").ToFloat();
        lifeBonus = baseExp * (perLifeBonus * 0.01f) * sessionAction.Life;
        if (sessionAction.Life == 20)
        {
          lifeBonus += baseExp * 0.01f * GlobalPreferences.ForceInstance.GetValue("survScoreBonus4SavesAllLifes", "0").ToFloat();
        }
        int money = sessionAction.Prime - sessionAction.SellPool;
        if (money > 0)
        {
          float perMoney = GlobalPreferences.ForceInstance.GetValue("survScoreBonus4SavedMoney", "0").ToFloat();
          moneyBonus = perMoney * money;
        }
      }
      float survScoreCoef = GlobalPreferences.ForceInstance.GetValue("survivalScoreCoef", "3").ToFloat();
      reward.BaseScore = (int)(baseExp * survScoreCoef);
      reward.LifeScore = (int)((lifeBonus + moneyBonus) * survScoreCoef);
      reward.TotalScore = reward.BaseScore + reward.LifeScore;
    }

    public void Do()
    {
      _taskStatus.Status = TaskStates.Doing;
      if (_sessionAction != null)
      {
        try
        {
          _ls = ProfileManager.Instance.Profile.GetLevelStatistic(_sessionAction.LevelKey, _sessionAction.Mode);

          _parts = ProfileParts.Main | ProfileParts.StoryLevels;
          ProfileManager.Instance.Profile.LastLevel = _sessionAction.LevelKey;
          ProfileManager.Instance.Profile.LastMode = _sessionAction.Mode;
          // GamesCount grows for every result, but rewards are built only for Win or Lose.
          _ls.GamesCount++;

          if (_sessionAction.Result == GameStates.Lose || _sessionAction.Result == GameStates.Win)
          {
            // обновляем статистику
            _syncProfile = true;
              _result.Return = new SessionReward();
              // Stars equal the waves count, and the level keeps its best.
              _result.Return.Stars = _sessionAction.WavesCount;
              if (_ls.Stars < _result.Return.Stars)
                _ls.Stars = _result.Return.Stars;

              CalcSilver(_ls, _result.Return, _sessionAction);
              ProfileManager.Instance.Profile.Silver += _result.Return.TotalSilver;
          
              CalcExp(_ls, _result.Return, _sessionAction);
              // AddExp reports whether the profile levelled up and may add parts by ref.
              _result.Return.LevelUp = ProfileHelper.AddExp(_result.Return.TotalExp, ProfileManager.Instance.Profile, _ls.LevelKey + _ls.Mode, ref _parts);
          
              CalcScore(_ls, _result.Return, _sessionAction);

              // Only an improvement counts: stored 400 and new 450 add 50 to EventScore and store
              // 450.
              if (_result.Return.TotalScore > _ls.Score)
              {
                ProfileManager.Instance.Profile.EventScore += _result.Return.TotalScore - _ls.Score;
                _ls.Score = _result.Return.TotalScore;
                _result.Return.NewHighScore = true;                
              }

              ProfileHelper.TrySetEventLoot(ProfileManager.Instance.Profile, ref _parts);
          }
          // Taken inside the try, so a failure here sets error 666 and Complete then skips saving.
          _profileToSave = ProfileStorage.Instance.GetSaveProfile(_parts, ProfileManager.Instance.Profile);
        }
        catch (Exception ex)
        {
          Exception = ex;
          _result.Error = new ServerError { Id = 666, Message = ex.Message };
        }
      }
      else
      {
        _result.Error = new ServerError() { Id = 101, Message = "Incorrect type of request" };
      }
      // Done is set even when an error was recorded.
      _taskStatus.Status = TaskStates.Done;
    }

    public void Complete()
    {
      try
      {
        // With an error, nothing is saved, synced or reported; only the unlock in finally runs.
        if (_result.Error == null)
        {
          if (_profileToSave != null)
            ProfileStorage.Instance.SaveProfile(_profileToSave, _parts == ProfileParts.All);
          else
            ProfileStorage.Instance.SaveCurrentProfile(_parts);

          if (_syncProfile && SyncManager.Instance != null && SyncManager.Instance.CanSynchronize)
            ProfileManager.Instance.SyncProfile();

          if (SyncManager.Instance != null && SyncManager.Instance.CanSendStatistics)
            ProfileManager.Instance.SendStatistics(_sessionAction.Mode.IsRandom() ? StatEventTypes.GrindSession : StatEventTypes.Session, _sessionAction);

          if (_result.Return != null)
          {
            // Built only when a reward exists, from level key, mode and Win or Lose.
            ProfileManager.Instance.Profile.LastSessionResult = _ls.LevelKey + _ls.Mode + "_" + ((_sessionAction.Result == GameStates.Win) ? "Win" : "Lose");

            if (StatisticManager.Exists)
            {
              Dictionary<string, string> eventData = new Dictionary<string, string>();

              eventData.Add("experience", _result.Return.TotalExp.ToString());
              eventData.Add("silver", _result.Return.TotalSilver.ToString());
              eventData.Add("waves", _sessionAction.WavesCount.ToString());

              KongregateManager.SubmitStatistics("winlevel", 1);
              StatisticManager.Instance.SendCustomEvent("win", 
                                                        "Progress", 
                                                        "Campaign", 
                                                        StatisticManager.ConvertLevelKey(_sessionAction.LevelKey) +  _sessionAction.Mode,
                                                        "1", 
                                                        ProfileManager.Instance.Profile.Level.ToString(), 
                                                        eventData);
            }
            
          }
        }
      }
      catch (Exception ex)
      {
        Exception = ex;
        _result.Error = new ServerError() { Id = 666, Message = ex.Message };
      }
      finally
      {
        ProfileManager.Instance.Profile.UnlockNotification(true);
      }
      _taskStatus.Status = TaskStates.Complete;
    }

    public ITaskStatus GetTaskStatus()
    {
      return _taskStatus;
    }
  }
}
