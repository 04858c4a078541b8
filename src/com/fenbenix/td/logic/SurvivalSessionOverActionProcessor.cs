/*
 * Applies the outcome of a finished survival session to the player's profile: it updates level
 * counters, grants silver, experience, score and cards, then saves, syncs and reports statistics.
 * The work is split into three calls. StartProcess captures the action, turns on achievement
 * statistics collection and locks profile notifications. Do changes the profile and gathers the
 * ProfileParts to save in _parts. Complete persists and sends events, and always turns collection
 * off and unlocks notifications. Process runs all three in a row, and instance fields carry the
 * per-action state between them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.transaction;
using com.fenbenix.td.model;
using com.fenbenix.td.utils.multithreading;
using UnityEngine;
using Logger = com.fenbenix.td.utils.Logger;

namespace com.fenbenix.td.logic
{
    public class SurvivalSessionOverActionProcessor : IActionProcessor, ITask
    {
        public SurvivalSessionOverActionProcessor()
        {
        }

        /// <summary>
        /// StartProcess returns this same instance, so Do and Complete act on the fields it just
        /// set; failures are reported through the result's Error rather than thrown from Do or
        /// Complete.
        /// </summary>
        public object Process( ServerAction action )
        {
            ITask task = StartProcess(action);

            task.Do();

            task.Complete();
            return Return;
        }

        /// <summary>
        /// An action that is not a SessionAction leaves _sessionAction null, which Do turns into
        /// error 101. Complete must follow, because only its finally block resets CollectStatistics
        /// and releases the notification lock taken here.
        /// </summary>
        public ITask StartProcess( ServerAction action )
        {
            _sessionAction = action as SessionAction;
            _result = new SessionActionResult {
                Type = action.Type
            };

            AchieveHelper.CollectStatistics = true;
            ProfileManager.Instance.Profile.LockNotification();
            
            // Read once per action; any nonzero value suppresses the rate trigger check in Do.
            _rateDisabled = PlayerPrefs.GetInt( "rateDisabled", 0 );

            return this;
        }

        public void Do()
        {
            _taskStatus.Status = TaskStates.Doing;
            if ( _sessionAction != null )
            {
                try
                {
                    // _ls is kept in a field because Complete reads its LevelKey and Mode to build
                    // the session result string.
                    _ls = ProfileManager.Instance.Profile.GetLevelStatistic( _sessionAction.LevelKey, _sessionAction.Mode );

                    // Random survival saves grind statistics; every other mode saves story levels,
                    // plus Main in both cases.
                    bool rnd = _ls.Mode == GameModes.RandomSurvival;
                    _parts = ProfileParts.Main;
                    if ( rnd )
                        _parts = _parts | ProfileParts.GrindStatistics;
                    else
                        _parts = _parts | ProfileParts.StoryLevels;

                    ProfileManager.Instance.Profile.LastLevel = _sessionAction.LevelKey;
                    ProfileManager.Instance.Profile.LastMode = _sessionAction.Mode;

                    // GamesCount grows for every outcome, including exits; Loses and Wins grow
                    // only for their own result.
                    _ls.GamesCount++;
                    if ( _sessionAction.Result == GameStates.Lose )
                        _ls.Loses++;
                    if ( _sessionAction.Result == GameStates.Win )
                        _ls.Wins++;

                    // Exiting a random mode after reaching the first stage's wave count
                    // regenerates the grind but grants no reward, so _result.Return stays null.
                    // Example with stages[0].wavesCount = 10: exit at wave 12 takes this branch,
                    // exit at wave 8 takes neither branch and only the counters change.
                    if ( _sessionAction.Mode.IsRandom() && _sessionAction.Result == GameStates.Exit && _sessionAction.WavesCount >= _ls.LevelSL.stages[0].wavesCount )
                    {
                        GrindsHelper.GenerateGrind( _ls.LevelKey, _ls.Mode, ProfileManager.Instance.Profile, false);
                        _parts = _parts | ProfileParts.GrindLevelSLSurvival;
                        _syncProfile = true;
                    }
                    else if ( (_sessionAction.Result == GameStates.Lose && _sessionAction.WavesCount >= _ls.LevelSL.stages[0].wavesCount) || _sessionAction.Result == GameStates.Win )
                    {
                        _syncProfile = true;

                        _result.Return = new SessionReward();
                        // Stars equal the waves survived, and the stored star record only ever
                        // rises.
                        _result.Return.Stars = _sessionAction.WavesCount;

                        if ( _ls.Stars < _result.Return.Stars )
                            _ls.Stars = _result.Return.Stars;

                        // Silver
                        CalcSilver( _ls, _result.Return, _sessionAction );
                        ProfileManager.Instance.Profile.Silver += _result.Return.TotalSilver;

                        // Exp
                        CalcExp( _ls, _result.Return, _sessionAction );
                        // AddExp may add flags to _parts through ref; its return value becomes
                        // LevelUp. The level key plus mode string is passed along with the
                        // experience.
                        _result.Return.LevelUp = ProfileHelper.AddExp( _result.Return.TotalExp, ProfileManager.Instance.Profile, _ls.LevelKey + _ls.Mode, ref _parts );

                        // Score is not calculated in random survival.
                        if ( !rnd )
                        {
                            // Score and HighScore
                            CalcScore( _ls, _result.Return, _sessionAction );
                            // Only an improvement over the best counts. Example: best 500, new 650
                            // gives the profile +150, the best becomes 650 and NewHighScore is
                            // set; a new score of 400 changes nothing.
                            if ( _result.Return.TotalScore > _ls.Score )
                            {
                                ProfileManager.Instance.Profile.Score += _result.Return.TotalScore - _ls.Score;
                                _ls.Score = _result.Return.TotalScore;
                                _result.Return.NewHighScore = true;
                            }
                        }

                        // Cards
                        if ( _sessionAction.Result == GameStates.Win && _ls.Wins == 1 )
                        {
                            if ( _ls.LevelSL.reward.rewardCards != null && _ls.LevelSL.reward.rewardCards.Length > 0 )
                                for ( int i = 0; i < _ls.LevelSL.reward.rewardCards.Length; i++ )
                                {
                                    // Each fixed reward card is created fresh, tagged with the
                                    // level key plus mode as its Source, and placed into
                                    // BufferCollection under its own Id.
                                    Card card = ProfileHelper.CreateCard( _ls.LevelSL.reward.rewardCards[i] );
                                    card.Source = _ls.LevelKey + _ls.Mode;
                                    ProfileManager.Instance.Profile.BufferCollection.Add( card.Id, card );

                                    _parts = _parts | ProfileParts.BufferCollection;
                                }

                            if ( _ls.LevelSL.reward.rewardDrop != null && _ls.LevelSL.reward.rewardDrop.rg > 0 )
                            {
                                // The drop group rg yields generated cards; only each one's Key is
                                // used, to create a new card that is buffered the same way.
                                Card[] l = ProfileHelper.GenerateCards( _ls.LevelSL.reward.rewardDrop.rg );
                                foreach ( var item in l )
                                {
                                    Card card = ProfileHelper.CreateCard( item.Key );
                                    card.Source = _ls.LevelKey + _ls.Mode;
                                    ProfileManager.Instance.Profile.BufferCollection.Add( card.Id, card );
                                    _parts = _parts | ProfileParts.BufferCollection;
                                }
                            }
                        }

                        // Random survival regenerates its grind after the reward, in the same way
                        // as the exit branch above.
                        if ( rnd )
                        {
                            GrindsHelper.GenerateGrind( _ls.LevelKey, _ls.Mode, ProfileManager.Instance.Profile, false);
                            _parts = _parts | ProfileParts.GrindLevelSLSurvival;
                        }

                        ProfileHelper.TrySetEventLoot( ProfileManager.Instance.Profile, ref _parts );

                        // Achieves
                        AchieveHelper.CheckAchieves( _sessionAction, 0, ref _parts );

                        // Rate offer trigger   // don't show in randomrage
                        if ( !rnd && _rateDisabled == 0 && _ls.Wins == 1 )
                            ContextOffersHelper.CheckRateTrigger( ProfileManager.Instance.Profile, _sessionAction.Result, ref _parts );

                    }

                    // Context offer triggers run for every outcome, including exits and short
                    // losses that got no reward.
                    ContextOffersHelper.CheckTrigers( ProfileManager.Instance.Profile, _ls.LevelKey, _ls.Mode, _sessionAction.Result, ref _parts );
                    // The save snapshot is built here from the gathered parts, and Complete writes
                    // it.
                    _profileToSave = ProfileStorage.Instance.GetSaveProfile( _parts, ProfileManager.Instance.Profile );
                }
                catch ( Exception ex )
                {
                    // Any exception in Do becomes error 666; Complete then skips saving and
                    // sending, but still unlocks.
                    Logger.LogWarning( ex.ToString() );
                    Exception = ex;
                   _result.Error = new ServerError { Id = 666, Message = ex.Message };
                }
            }
            else
            {
                _result.Error = new ServerError {Id = 101, Message = "Incorrect type of request"};
            }
            // Done is set even when Error is set.
            _taskStatus.Status = TaskStates.Done;
        }

        public void Complete()
        {
            try {
            if ( _result.Error == null )
            {
                // Saves the snapshot from Do, flagging whether every part was requested; it falls
                // back to saving the live profile's parts when no snapshot was produced.
                if ( _profileToSave != null )
                    ProfileStorage.Instance.SaveProfile( _profileToSave, _parts == ProfileParts.All );
                else
                    ProfileStorage.Instance.SaveCurrentProfile( _parts );
                // Syncs only after a reward or grind branch set _syncProfile, and only when a
                // SyncManager exists and allows it.
                if ( _syncProfile && SyncManager.Instance != null && SyncManager.Instance.CanSynchronize )
                    ProfileManager.Instance.SyncProfile();

                if ( SyncManager.Instance != null && SyncManager.Instance.CanSendStatistics )
                {
                    // Random modes report a GrindSession event and others a Session event. The
                    // achievement queue is drained only when sending is allowed; otherwise it is
                    // left as it is.
                    ProfileManager.Instance.SendStatistics( _sessionAction.Mode.IsRandom() ? StatEventTypes.GrindSession : StatEventTypes.Session, _sessionAction );
                    while ( AchieveHelper.AchieveStatistics.Count > 0 )
                    {
                        AchieveGainedParam param = AchieveHelper.AchieveStatistics.Dequeue();
                        ProfileManager.Instance.SendStatistics( StatEventTypes.AchieveGained, param );
                    }
                }

                // Statistic
                if ( _result.Return != null )
                {
                    ProfileManager.Instance.Profile.LastSessionResult = _ls.LevelKey + _ls.Mode + "_" + (_sessionAction.Result == GameStates.Win ? "Win" : "Lose");
                    if ( StatisticManager.Exists )
                    {
                        Dictionary<string, string> value = new Dictionary<string, string>();
                        value.Add( "experience", _result.Return.TotalExp.ToString() );
                        value.Add( "silver", _result.Return.TotalSilver.ToString() );

                        // Both branches submit "winlevel" and send a "win" event with the
                        // experience and silver totals; they differ only in the category, Farm or
                        // Campaign. Rewarded losses are reported this way too.
                        if ( _sessionAction.Mode.IsRandom() )
                        {
                            KongregateManager.SubmitStatistics( "winlevel", 1 );
                            StatisticManager.Instance.SendCustomEvent( "win", "Progress", "Farm", StatisticManager.ConvertLevelKey( _sessionAction.LevelKey ) + _sessionAction.Mode, "1",
                                                                      ProfileManager.Instance.Profile.Level.ToString(), value );
                        }
                        else
                        {
                            KongregateManager.SubmitStatistics( "winlevel", 1 );
                            StatisticManager.Instance.SendCustomEvent( "win", "Progress", "Campaign", StatisticManager.ConvertLevelKey( _sessionAction.LevelKey ) + _sessionAction.Mode, "1",
                                                                      ProfileManager.Instance.Profile.Level.ToString(), value );
                        }
                    }
                }
            }
            }
            catch ( Exception ex )
            {
                Logger.LogWarning( ex.ToString() );
                // A failure while saving or sending overwrites the result with error 666 and
                // records the exception.
                Exception = ex;
                _result.Error = new ServerError { Id = 666, Message = ex.Message };
            }
            finally
            {
                // Always undoes what StartProcess set, whatever the outcome of the work above.
                AchieveHelper.CollectStatistics = false;
                ProfileManager.Instance.Profile.UnlockNotification( true );
            }
            // Complete is the last state and follows Done from Do.
            _taskStatus.Status = TaskStates.Complete;
        }

        public ITaskStatus GetTaskStatus()
        {
            return _taskStatus;
        }

        /// <summary>
        /// Holds the last exception caught by Do or Complete; it stays null on success.
        /// </summary>
        public Exception Exception { get; private set; }

        public object Return { get { return _result; } }

        /// <summary>
        /// Base silver is baseMoney + bonus × waves, passed through the silver talent modifier. A
        /// win adds a percentage of the base for each remaining life. Example: baseMoney 100, bonus
        /// 5, 10 waves gives 150 (talent neutral); a life percentage of 2 with Life 20 gives 150 ×
        /// 0.02 × 20 = 60; an all-lives percentage of 10 adds 15, so the bonus is 75 and the total
        /// 225. Missing preferences default to 0, which means no bonus.
        /// </summary>
        public static void CalcSilver( LevelStatistic ls, SessionReward reward, SessionAction sessionAction )
        {
            float baseSilver = ls.LevelSL.reward.rewardMoney.baseMoney + ls.LevelSL.reward.rewardMoney.bonus * sessionAction.WavesCount;
            float bonusSilver = 0;

            baseSilver = BaseTalent.Instance.ModFloatType( baseSilver, TalentsNameTypes.IncreaseSilverBonus );

            if ( sessionAction.Result == GameStates.Win )
            {
                float savedLifeModifier = GlobalPreferences.ForceInstance.GetValue( "survSilverBonus4SavedLife", "0" ).ToFloat();

                bonusSilver = baseSilver * ( savedLifeModifier * 0.01f ) * sessionAction.Life;                
                // A Life value of exactly 20 adds the all-lives percentage of the base on top of
                // the per-life bonus.
                if( sessionAction.Life == 20 )
                    bonusSilver += baseSilver * 0.01f * GlobalPreferences.ForceInstance.GetValue( "survSilverBonus4SavesAllLifes", "0" ).ToFloat();
            }

            // Values are truncated to int separately, so the total is the sum of truncated parts;
            // BonusSilver mirrors LifeSilver.
            reward.BaseSilver = (int)baseSilver;
            reward.LifeSilver = (int)bonusSilver;
            reward.BonusSilver = reward.LifeSilver;
            reward.TotalSilver = reward.BaseSilver + reward.LifeSilver;
        }

        /// <summary>
        /// Follows CalcSilver's base and life steps using the XP config and the experience talent,
        /// and adds a money bonus on a win. Prime minus SellPool, if positive, is multiplied by
        /// survXpBonus4SavedMoney. Example: Prime 300, SellPool 100, modifier 0.5 gives 100 before
        /// the talent is applied.
        /// </summary>
        public static void CalcExp( LevelStatistic ls, SessionReward reward, SessionAction sessionAction )
        {
            float baseXp = ls.LevelSL.reward.rewardXP.baseXP + ls.LevelSL.reward.rewardXP.bonus * sessionAction.WavesCount;
            float bonusSaveLife = 0;
            float bonusMoney = 0;

            baseXp = BaseTalent.Instance.ModFloatType( baseXp, TalentsNameTypes.IncreaseExpBonus );

            if ( sessionAction.Result == GameStates.Win )
            {
                var savedLifeModifier = GlobalPreferences.ForceInstance.GetValue( "survXpBonus4SavedLife", "0" ).ToFloat();
                bonusSaveLife = baseXp * ( savedLifeModifier * 0.01f ) * sessionAction.Life;
                if( sessionAction.Life == 20 )
                    bonusSaveLife += baseXp * 0.01f * GlobalPreferences.ForceInstance.GetValue( "survXpBonus4SavesAllLifes", "0" ).ToFloat();
                
                var moneyOver = sessionAction.Prime - sessionAction.SellPool;
                if ( moneyOver > 0 )
                {
                    var moneyModifier = GlobalPreferences.ForceInstance.GetValue( "survXpBonus4SavedMoney", "0" ).ToFloat();
                    bonusMoney = moneyModifier * moneyOver;
                    // The talent modifier is applied to the money bonus on its own; the life bonus
                    // already comes from the talent-modified base.
                    if( bonusMoney > 0 )
                        bonusMoney = BaseTalent.Instance.ModFloatType( bonusMoney, TalentsNameTypes.IncreaseExpBonus );
                }
            }

            reward.BaseExp = (int)baseXp;
            reward.LifeExp = (int)bonusSaveLife;
            reward.BonusExp = (int)bonusMoney;
            reward.TotalExp = reward.BaseExp + reward.LifeExp + reward.BonusExp;
        }

        /// <summary>
        /// Score reuses the XP reward config but applies no talent modifier; each part is
        /// multiplied by survivalScoreCoef, which defaults to 3. Example: baseXP 50, bonus 2, 10
        /// waves gives 70, so BaseScore is 210. The life and money bonuses are combined into
        /// LifeScore.
        /// </summary>
        public static void CalcScore( LevelStatistic ls, SessionReward reward, SessionAction sessionAction )
        {
            float baseXp = ls.LevelSL.reward.rewardXP.baseXP + ls.LevelSL.reward.rewardXP.bonus * sessionAction.WavesCount;
            float bonusSaveLife = 0;
            float bonusMoney = 0;

            if ( sessionAction.Result == GameStates.Win )
            {
                var savedLifeModifier = GlobalPreferences.ForceInstance.GetValue( "survScoreBonus4SavedLife", "0" ).ToFloat();
                bonusSaveLife = baseXp * ( savedLifeModifier * 0.01f ) * sessionAction.Life;
                if( sessionAction.Life == 20 )
                    bonusSaveLife += baseXp * 0.01f * GlobalPreferences.ForceInstance.GetValue( "survScoreBonus4SavesAllLifes", "0" ).ToFloat();
                
                var moneyOver = sessionAction.Prime - sessionAction.SellPool;
                if ( moneyOver > 0 )
                {
                    var moneyModifier = GlobalPreferences.ForceInstance.GetValue( "survScoreBonus4SavedMoney", "0" ).ToFloat();
                    bonusMoney = moneyModifier * moneyOver;
                }
            }

            float scoreCoef = GlobalPreferences.ForceInstance.GetValue( "survivalScoreCoef", "3" ).ToFloat();
            reward.BaseScore = (int)( baseXp * scoreCoef );
            reward.LifeScore = (int)( ( bonusSaveLife + bonusMoney ) * scoreCoef );
            reward.TotalScore = reward.BaseScore + reward.LifeScore;
        }

        private SessionAction _sessionAction;
        private SessionActionResult _result;
        /// <summary>
        /// Gathers ProfileParts flags across Do and the helper calls; it decides what Complete
        /// saves.
        /// </summary>
        private ProfileParts _parts;
        /// <summary>
        /// Set only by the exit-grind branch and the reward branch; it gates SyncProfile in
        /// Complete.
        /// </summary>
        private bool _syncProfile;
        /// <summary>
        /// The save snapshot from GetSaveProfile; if it is null, Complete saves the live profile
        /// instead.
        /// </summary>
        private Dictionary<string, string> _profileToSave;
        private LevelStatistic _ls;
        private int _rateDisabled;

        private TaskStatus _taskStatus = new TaskStatus(){
            Status = TaskStates.ToDo
        };
    }
}
