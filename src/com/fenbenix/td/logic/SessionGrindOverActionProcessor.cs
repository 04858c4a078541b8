/*
 * Settles the end of a grind session in three steps that must run in order. StartProcess stores
 * the action, creates the result, turns on achievement statistics collection and locks profile
 * notifications. Do updates the level statistic, and on a win it pays silver and experience, rolls
 * loot, checks achievements and generates the next grind, then builds the save data. Complete
 * saves, syncs, sends analytics, then unlocks notifications and stops collection in its finally
 * block. Process runs all three synchronously, and the instance can also be driven as an ITask;
 * its fields carry state between the steps, so one instance serves one session at a time.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using System.Collections.Generic;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.multithreading;
namespace com.fenbenix.td.logic {
	public class SessionGrindOverActionProcessor : IActionProcessor, ITask {		
        private com.fenbenix.td.transaction.SessionAction _sessionGrindAction = null;
        private SessionActionResult _result = null;
        private ProfileParts _parts;
        private LevelStatistic _ls = null;
        private Dictionary<string, string> _profileToSave = null;

        private TaskStatus _taskStatus = new TaskStatus { Status = TaskStates.ToDo };
        /// <summary>
        /// Holds the exception last caught in Do or Complete; each such error is also copied into
        /// the result as code 666.
        /// </summary>
        public Exception Exception { get; private set; }

        public SessionGrindOverActionProcessor() { }
        #region IActionProcessor implementation

        public object Process(ServerAction action)
        {
            // StartProcess returns this same instance, so Do and Complete act on the fields it has
            // just set.
            ITask task = StartProcess(action);
            task.Do();
            task.Complete();
            return _result;
        }

        public ITask StartProcess(ServerAction action)
        {
            _sessionGrindAction = action as com.fenbenix.td.transaction.SessionAction;
            _result = new SessionActionResult() { Type = ServerActionTypes.SessionGrindOver};

            // Collection is switched off again only in Complete's finally block. A caller driving
            // the task must call Complete after StartProcess, or the flag stays on and
            // notifications stay locked.
            AchieveHelper.CollectStatistics = true;
            ProfileManager.Instance.Profile.LockNotification();
            return this;
        }

        public void Do()
        {
            _taskStatus.Status = TaskStates.Doing;
            // A wrong action type skips all work with error 101, but Complete still runs its
            // finally block and unlocks.
            if (_sessionGrindAction != null) {
                try
                {

                    _ls = ProfileManager.Instance.Profile.GetLevelStatistic(_sessionGrindAction.LevelKey, _sessionGrindAction.Mode);
                    // This is the base save mask. Each branch below ORs in the parts it changes,
                    // and the helpers take it by ref to add their own.
                    _parts = ProfileParts.Main | ProfileParts.GrindStatistics;

                    ProfileManager.Instance.Profile.LastLevel = _sessionGrindAction.LevelKey;
                    ProfileManager.Instance.Profile.LastMode = _sessionGrindAction.Mode;

                    // Only Lose bumps the loss count; any result other than Win skips the whole
                    // reward block below.
                    if (_sessionGrindAction.Result == GameStates.Lose) {
                        _ls.Loses += 1;
                    }

                    // A fresh, empty reward is attached even on a loss.
                    _result.Return = new SessionReward();
                    if (_sessionGrindAction.Result == GameStates.Win) {
                        // Each random mode marks its own grind part to be saved; any other mode
                        // adds none here.
                        switch (_sessionGrindAction.Mode) {
                            case GameModes.RandomEasy: {               
                                _parts |= ProfileParts.GrindLevelSLEasy;
                                break;
                            }
                            case GameModes.RandomMedium: {
                                _parts |= ProfileParts.GrindLevelSLMedium;
                                break;
                            }
                            case GameModes.RandomHard: {
                                _parts |= ProfileParts.GrindLevelSLHard;
                                break;
                            }
                            case GameModes.RandomSurvival: {
                                _parts |= ProfileParts.GrindLevelSLSurvival;
                                break;
                            }
                        }


                        int baseSilver = CalcBaseSilver(_ls);
                        int bonusSilver = CalcBonusSilver(baseSilver, _sessionGrindAction.Life, _ls);
                        int baseExp = CalcBaseExp(_ls);
                        int bonusExp = CalcBonusExp(baseExp, _sessionGrindAction.Life, _sessionGrindAction.SellPool, _sessionGrindAction.Prime, _ls);

                        bool levelUp = false;

                        // Rewards are applied only when their total is positive, so a total of
                        // zero or less changes nothing.
                        if (baseSilver + bonusSilver > 0) {
                            ProfileManager.Instance.Profile.Silver += (baseSilver + bonusSilver);
                        }
                        if (baseExp + bonusExp > 0) {
                            // AddExp reports whether the player levelled up and may add parts
                            // through the ref mask; it receives the level key joined with the
                            // mode.
                            levelUp = ProfileHelper.AddExp(baseExp + bonusExp, ProfileManager.Instance.Profile, _ls.LevelKey + _ls.Mode, ref _parts);
                        }

                        int lTable = _ls.LevelSL.reward.rewardDrop.rg;

                        // The new loot replaces whatever Loot the profile held before.
                        Loot lootFirst = ProfileHelper.CreateLoot(lTable, LootTypes.LootGame, false, _ls.LevelKey + _ls.Mode);
                        ProfileManager.Instance.Profile.Loot = lootFirst;

                        _result.Return.BaseSilver = baseSilver;
                        _result.Return.BonusSilver = bonusSilver;
                        _result.Return.TotalSilver = baseSilver + bonusSilver;
                        _result.Return.BaseExp = baseExp;
                        _result.Return.BonusExp = bonusExp;
                        _result.Return.TotalExp = baseExp + bonusExp;
                        _result.Return.LevelUp = levelUp;

                        AchieveHelper.CheckAchieves(_sessionGrindAction, 0, ref _parts);

                        // A hard win removes the hard grind and generates a survival grind for the
                        // same level; other modes regenerate the grind of the mode just won.
                        if (_sessionGrindAction.Mode == GameModes.RandomHard) {
                            ProfileManager.Instance.Profile.Grinds.Remove(GameModes.RandomHard);
                            GrindsHelper.GenerateGrind(_sessionGrindAction.LevelKey, GameModes.RandomSurvival, ProfileManager.Instance.Profile);
                            _parts |= ProfileParts.GrindLevelSLSurvival;
                        } else {
                            GrindsHelper.GenerateGrind(_sessionGrindAction.LevelKey, _sessionGrindAction.Mode, ProfileManager.Instance.Profile);
                        }

                        ProfileHelper.TrySetEventLoot(ProfileManager.Instance.Profile, ref _parts);
                    }

                    // Runs for wins and losses alike, after the reward block, so it sees the
                    // updated profile.
                    ContextOffersHelper.CheckTrigers(ProfileManager.Instance.Profile, _ls.LevelKey, _ls.Mode, _sessionGrindAction.Result, ref _parts);

                    // The save data is built here in Do, while notifications are locked; Complete
                    // only writes it.
                    _profileToSave = ProfileStorage.Instance.GetSaveProfile(_parts, ProfileManager.Instance.Profile);

                }
                catch (Exception e)
                {
                    Logger.LogWarning(e.ToString());
                    Exception = e;
                    _result.Error = new ServerError() { Id = 666, Message = e.Message };
                }

                

            } else {
                _result.Error = new ServerError() { Id = 101, Message = "Incorrect type of request" };
            }
            // Done is set even after an error; Complete then checks the result's Error to decide
            // whether to save.
            _taskStatus.Status = TaskStates.Done;
        }

        public void Complete()
        {
            
            try
            {
                // If Do left an error, nothing is saved or sent, but the finally block still
                // unlocks.
                if (_result.Error == null) {

                    if (_profileToSave != null)
                    {
                        // The second argument is true only when the mask equals ProfileParts.All.
                        ProfileStorage.Instance.SaveProfile(_profileToSave, _parts == ProfileParts.All);
                    }
                    else
                    {
                        // Fallback when Do produced no save data.
                        ProfileStorage.Instance.SaveCurrentProfile(_parts);
                    }

                    // Joins the level key, the mode and a suffix with an underscore; any result
                    // other than Win is written as Lose.
                    ProfileManager.Instance.Profile.LastSessionResult = _ls.LevelKey + _ls.Mode + "_" + (_sessionGrindAction.Result == GameStates.Win ? "Win" : "Lose");

                    if (_sessionGrindAction.Result == GameStates.Win) {

                        // Profile sync is tried only after wins.
                        if (SyncManager.Instance != null && SyncManager.Instance.CanSynchronize)
                        {
                            ProfileManager.Instance.SyncProfile();
                        }

                        if (StatisticManager.Exists) {
                            var resumeparams = new Dictionary<string, string>();
                            resumeparams.Add("experience", _result.Return.TotalExp.ToString());
                            resumeparams.Add("silver", _result.Return.TotalSilver.ToString());
                            KongregateManager.SubmitStatistics("winlevel", 1);

                            StatisticManager.Instance.SendCustomEvent(
                                "win",
                                "Progress",
                                "Farm",
                                StatisticManager.ConvertLevelKey(_sessionGrindAction.LevelKey) + _sessionGrindAction.Mode,
                                "1",
                                ProfileManager.Instance.Profile.Level.ToString(),
                                resumeparams);
                        }

                    }
                    else if (StatisticManager.Exists) {
                        var resumeparams = new Dictionary<string, string>();
                        // The loss reason is the result's name, so any result other than Win is
                        // reported through this event.
                        resumeparams.Add("loss_reason", _sessionGrindAction.Result.ToString());
                        StatisticManager.Instance.SendCustomEvent(
                            "loss",
                            "Progress",
                            "Farm",
                            StatisticManager.ConvertLevelKey(_sessionGrindAction.LevelKey) + _sessionGrindAction.Mode,
                            "1",
                            ProfileManager.Instance.Profile.Level.ToString(),
                            resumeparams);
                    }

                    if (SyncManager.Instance != null && SyncManager.Instance.CanSendStatistics) {

                        ProfileManager.Instance.SendStatistics(StatEventTypes.GrindSession, _sessionGrindAction);
                        // Drains the queue filled while collection was on, sending each gained
                        // achievement once; if statistics cannot be sent, the queue is left as it
                        // is.
                        while (AchieveHelper.AchieveStatistics.Count > 0) {
                            AchieveGainedParam ag = AchieveHelper.AchieveStatistics.Dequeue();
                            ProfileManager.Instance.SendStatistics(StatEventTypes.AchieveGained, ag);
                        }
                    }


                }
            }
            catch (Exception e)
            {
                Logger.LogWarning(e.ToString());
                Exception = e;
                _result.Error = new ServerError() { Id = 666, Message = e.Message };
            }
            finally
            {
                // Runs whether saving succeeded or threw, undoing the flag and lock set in
                // StartProcess.
                AchieveHelper.CollectStatistics = false;
                ProfileManager.Instance.Profile.UnlockNotification(true);
            }

            _taskStatus.Status = TaskStates.Complete;
        }

        public ITaskStatus GetTaskStatus()
        {
            return _taskStatus;
        }

        /// <summary>
        /// Exposes the same result object that Process returns.
        /// </summary>
        public object Return { get { return _result; } }

        #endregion

        /// <summary>
        /// Base silver is the level's base money after the silver-bonus talent, cast to int, which
        /// drops the fraction.
        /// </summary>
        private int CalcBaseSilver(LevelStatistic ls) {
            float baseSilver = ls.LevelSL.reward.rewardMoney.baseMoney;
            baseSilver = BaseTalent.Instance.ModFloatType(baseSilver, TalentsNameTypes.IncreaseSilverBonus);

            return (int)baseSilver;
        }

        private int CalcBaseExp(LevelStatistic ls)
        {
            float baseExp = ls.LevelSL.reward.rewardXP.baseXP;
            baseExp = BaseTalent.Instance.ModFloatType(baseExp, TalentsNameTypes.IncreaseExpBonus);

            return (int)baseExp;
        }

        /// <summary>
        /// The bonus is a percentage of base silver for each life left, plus a further percentage
        /// when all 20 lives remain. For example, base 100 with per-life 2, all-lives 10 and 20
        /// lives gives 100/100*2*20 = 40, plus 10, so 50 before the talent modifier and the cast.
        /// </summary>
        private int CalcBonusSilver(int baseSilver, int lifeLeft, LevelStatistic ls)
        {

            int MaxLifeSessionValue = 20;
            float bonusSilver = 0;
            
            //5. Выплата за дополнительные жизни.
            float silverBonus4SavedLife = GlobalPreferences.ForceInstance.GetValue("silverBonus4SavedLife").ToFloat();
            bonusSilver += (baseSilver / 100f * silverBonus4SavedLife) * lifeLeft;

            //6. Выплаты за отсутствие потерь жизни в боях. 
            float silverBonus4SavesAllLifes = GlobalPreferences.ForceInstance.GetValue("silverBonus4SavesAllLifes").ToFloat();
            if(lifeLeft == MaxLifeSessionValue) bonusSilver +=  baseSilver / 100f * silverBonus4SavesAllLifes;

            bonusSilver = BaseTalent.Instance.ModFloatType(bonusSilver, TalentsNameTypes.IncreaseSilverBonus);

            return (int)bonusSilver;
        }

        /// <summary>
        /// endMoney receives the action's Prime value. The experience bonus uses the same life
        /// terms as silver, plus one point for every xpBonus4SavedMoney units of money ended above
        /// the sell pool. For example, base 50 with per-life 1, all-lives 20, 20 lives, end 300,
        /// pool 100 and divisor 50 gives 10 + 10 + 4 = 24.
        /// </summary>
        private int CalcBonusExp(int baseExp, int lifeLeft, int sellPool, int endMoney, LevelStatistic ls) {
            int MaxLifeSessionValue = 20;
            float bonusExp = 0;

            float xpBonus4SavedLife = GlobalPreferences.ForceInstance.GetValue("xpBonus4SavedLife").ToFloat();
            bonusExp += (baseExp / 100f * xpBonus4SavedLife) * lifeLeft;

            float xpBonus4SavesAllLifes = GlobalPreferences.ForceInstance.GetValue("xpBonus4SavesAllLifes").ToFloat();
            if(lifeLeft == MaxLifeSessionValue)  bonusExp +=  baseExp / 100f * xpBonus4SavesAllLifes;

            if (endMoney > sellPool) {
                float xpBonus4SavedMoney = GlobalPreferences.ForceInstance.GetValue("xpBonus4SavedMoney").ToFloat();
                bonusExp += (endMoney - sellPool) / xpBonus4SavedMoney;
            }

            // The talent modifier applies to the whole bonus, including the money part, before the
            // cast to int.
            bonusExp = BaseTalent.Instance.ModFloatType(bonusExp, TalentsNameTypes.IncreaseExpBonus);

            return (int)bonusExp;
        }
    }
}
