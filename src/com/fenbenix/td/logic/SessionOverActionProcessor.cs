/*
 * Finishes a played level: it records the result in the level's statistics and, on a win, awards
 * stars, silver, experience and score, opens following levels, queues reward cards, then saves and
 * reports. Work runs in three ordered stages. StartProcess captures the action and locks profile
 * notifications. Do changes the profile and builds both the save payload and the SessionReward.
 * Complete saves, sends statistics and unlocks notifications in its finally block. Errors in Do or
 * Complete become a ServerError on the result instead of propagating.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.multithreading;
using UnityEngine;

namespace com.fenbenix.td.logic
{
	public class SessionOverActionProcessor : IActionProcessor, ITask
	{
		/// <summary>
		/// Do sets Doing and then Done, and Complete sets Complete.
		/// </summary>
		TaskStatus _taskStatus = new TaskStatus(){ Status = TaskStates.ToDo };

		SessionAction _sessionAction;
		SessionActionResult _result;
		/// <summary>
		/// Bit flags for the profile sections touched during Do; Complete passes them to storage
		/// and saves everything only when they equal ProfileParts.All.
		/// </summary>
		ProfileParts _parts;
		LevelStatistic _ls;
		/// <summary>
		/// Stars newly earned this session, meaning the improvement over the stored best; stays 0
		/// on a loss or when there is no improvement.
		/// </summary>
		int _receivedStars;
		/// <summary>
		/// Read in StartProcess before CheckLike is called, so Do decides on the like state known
		/// when the session ended.
		/// </summary>
		FacebookManager.LikeInformation _likeRequestResult;
		/// <summary>
		/// Save payload built at the end of Do; when it is null, Complete saves the current profile
		/// by parts instead.
		/// </summary>
		Dictionary<string, string> _profileToSave;
		/// <summary>
		/// Any nonzero value stored in player prefs suppresses the rate trigger after a first win.
		/// </summary>
		int _rateDisabled;
		bool _reportFirstbossKillToAnalitics = false;
		
		/// <summary>
		/// Synchronous path: runs the three task stages back to back and returns the same result
		/// object that Return exposes.
		/// </summary>
		public object Process(ServerAction action)
		{
			var task = StartProcess(action);
			task.Do();
			task.Complete();
			return _result;
		}

		public ITask StartProcess(ServerAction action)
		{
			_sessionAction = action as SessionAction;
			_result = new SessionActionResult { Type = ServerActionTypes.SessionOver };
			
			// Stays on while the session is processed; Complete's finally block turns it off
			// again, so the two calls must always be paired.
			AchieveHelper.CollectStatistics = true;

			// Paired with UnlockNotification(true) in Complete's finally block, so Complete must
			// run after StartProcess even if Do fails.
			ProfileManager.Instance.Profile.LockNotification();

			_rateDisabled = PlayerPrefs.GetInt("rateDisabled", 0);

			_likeRequestResult = FacebookManager.LikeInformation.Unknown;
			// The like state is only read when the profile has not already recorded a like.
			if(FacebookManager.Instance != null
			   && !ProfileManager.Instance.Profile.CheckFlag(FlagProperties.UserLikedFacebookPage))
			{
				_likeRequestResult = FacebookManager.Instance.LikeRequestResult;
				FacebookManager.Instance.CheckLike();
			}

			return this;
		}
		
		public void Do()
		{
			_taskStatus.Status = TaskStates.Doing;

			// A non-session action skips every profile change and reports error 101.
			if (_sessionAction != null)
			{
				try
				{
					_ls = ProfileManager.Instance.Profile.GetLevelStatistic(_sessionAction.LevelKey, _sessionAction.Mode);

					_parts = ProfileParts.Main;

					ProfileManager.Instance.Profile.LastLevel = _sessionAction.LevelKey;
					ProfileManager.Instance.Profile.LastMode = _sessionAction.Mode;

					// Every finished session counts here, including exits and resets; only Lose
					// and Win feed the loss and win counters.
					_ls.GamesCount += 1;

					if (_sessionAction.Result == GameStates.Lose)
					{
						_ls.Loses += 1;
					}

					if (_sessionAction.Result == GameStates.Win)
					{
						_ls.Wins += 1;
					}

					_parts |= ProfileParts.StoryLevels;
					if (_sessionAction.Result == GameStates.Win)
					{
						ProfileManager.Instance.Profile.SetFlag(FlagProperties.FirstPlay, false);
						if (_ls.LevelKey == "Boss01")
							_reportFirstbossKillToAnalitics = true;

						// Stars depend only on remaining life, and the profile gains gold equal to
						// the improvement. Example: with 1 star stored, a win with 15 lives gives
						// 2 stars, so 1 new star and Gold +1; replaying with 15 lives again adds
						// nothing.
						var stars = CalcStars(_sessionAction.Life);

						var totalStars = 0;
						_receivedStars = 0;
						if (stars > _ls.Stars) 
						{
							totalStars = stars;
							_receivedStars = stars - _ls.Stars;
							ProfileManager.Instance.Profile.Gold += _receivedStars;
							KongregateManager.SubmitStatistics("earnstars", _receivedStars);

							_ls.Stars = stars;
						}

						// Silver and experience are paid on every win but shrink with repeated
						// wins through CalcPenalty, while score counts only its rise over the
						// stored best.
						var silverParam = CalcSilver(_ls, _sessionAction.Life);
						if (silverParam.totalValue > 0)
						{
							ProfileManager.Instance.Profile.Silver += (int)silverParam.totalValue;
						}

						bool expLevelUp = false;
						var expParam = CalcExp(_ls, _sessionAction.Life, _sessionAction.Prime, _sessionAction.SellPool);
						if (expParam.totalValue > 0)
						{
							// The level key plus mode is passed as the source; AddExp may widen
							// _parts and reports whether the player levelled up.
							expLevelUp = ProfileHelper.AddExp((int)expParam.totalValue, ProfileManager.Instance.Profile, _ls.LevelKey + _ls.Mode, ref _parts);
						}

						var isNewScore = false;
						var scoreParam = CalcScore(_ls, _sessionAction.Life, _sessionAction.Prime, _sessionAction.SellPool);
						if ((int)scoreParam.totalValue > _ls.Score)
						{
							isNewScore = true;
							// Only the difference over the level's best is added to the profile
							// total. Example: best 500, new 650 adds 150.
							ProfileManager.Instance.Profile.Score += (int)scoreParam.totalValue - _ls.Score;
							_ls.Score = (int)scoreParam.totalValue;
						}

						// Reward fields are truncated to int, and the Life values hold only the
						// life-bonus share because the Calc methods subtract the base.
						_result.Return = new SessionReward();

						_result.Return.BaseScore = (int)scoreParam.baseValue;
						_result.Return.LifeScore = (int)scoreParam.lifeValue;
						_result.Return.TotalScore = (int)scoreParam.totalValue;

						_result.Return.BaseSilver = (int)silverParam.baseValue;
						_result.Return.LifeSilver = (int)silverParam.lifeValue;
						_result.Return.TotalSilver = (int)silverParam.totalValue;

						_result.Return.BaseExp = (int)expParam.baseValue;
						_result.Return.LifeExp = (int)expParam.lifeValue;
						_result.Return.TotalExp = (int)expParam.totalValue;

						_result.Return.Stars = stars;
						_result.Return.NewHighScore	= isNewScore;
						_result.Return.LevelUp = expLevelUp;

						// Wins was already incremented above, so 1 means the first win of this
						// level and mode; the unlocks and rewards below happen once.
						if (_ls.Wins == 1) 
						{
							ContextOffersHelper.CheckTegraTrigger(ProfileManager.Instance.Profile, _ls);
							ContextOffersHelper.CheckFacebookTrigger(ProfileManager.Instance.Profile, _ls);

							ProfileManager.Instance.Profile.ProgressLevel = _sessionAction.LevelKey + _sessionAction.Mode;
							
							var levels = ProfileManager.Instance.Profile.GetSurvivalToOpen();
							foreach (var level in levels) 
							{
								level.Status = LevelStatisticStates.New;
							}

							var nextLevel = ProfileManager.Instance.Profile.GetNextLevel(_ls);

							// Status Opened marks this level as beaten, and New marks a level as open.
							_ls.Status = LevelStatisticStates.Opened;
							if (nextLevel != null) 
							{
								nextLevel.Status = LevelStatisticStates.New;
								// Grinds are generated only for levels with satellites, and a
								// successful generation adds the Grinds part to the save.
								if (nextLevel.LevelSL.satellites > 0 && GrindsHelper.TryGenerateGrinds(nextLevel, ProfileManager.Instance.Profile, false))
								{
									_parts |= ProfileParts.Grinds;
								}
							} 
							else if (_ls.Mode == GameModes.Normal)
							{
								// When GetNextLevel finds nothing and the mode is Normal, the
								// story level keyed by Level01 plus Hard is opened; in any other
								// mode nothing further opens.
								nextLevel = ProfileManager.Instance.Profile.StoryLevels["Level01" + GameModes.Hard];
								nextLevel.Status = LevelStatisticStates.New;
								if (nextLevel.LevelSL.satellites > 0 && GrindsHelper.TryGenerateGrinds(nextLevel, ProfileManager.Instance.Profile, false))
								{
									_parts |= ProfileParts.Grinds;
								}
							}

							// Fixed reward cards and random drop cards both go into the buffer
							// collection, with the level key plus mode as their source.
							if (_ls.LevelSL.reward.rewardCards != null && _ls.LevelSL.reward.rewardCards.Length > 0)
							{
								for (var i = 0; i < _ls.LevelSL.reward.rewardCards.Length; i++) 
								{
									var card = ProfileHelper.CreateCard(_ls.LevelSL.reward.rewardCards[i]);
									card.Source = _ls.LevelKey + _ls.Mode;
									ProfileManager.Instance.Profile.BufferCollection.Add(card.Id, card);

									_parts |= ProfileParts.BufferCollection;
								}
							}
							
							if (_ls.LevelSL.reward.rewardDrop != null && _ls.LevelSL.reward.rewardDrop.rg > 0)
							{
								var cards = ProfileHelper.GenerateCards(_ls.LevelSL.reward.rewardDrop.rg);
								foreach (var c in cards)
								{
									var card = ProfileHelper.CreateCard(c.Key);
									card.Source = _ls.LevelKey + _ls.Mode;
									ProfileManager.Instance.Profile.BufferCollection.Add(card.Id, card);

									_parts |= ProfileParts.BufferCollection;
								}
							}
						}
						
						ProfileHelper.TrySetEventLoot(ProfileManager.Instance.Profile, ref _parts);

						// totalStars stays 0 unless the star record improved this session.
						AchieveHelper.CheckAchieves(_sessionAction, totalStars, ref _parts);
						
						if (_rateDisabled == 0 && _ls.Wins == 1)
						{
							ContextOffersHelper.CheckRateTrigger(ProfileManager.Instance.Profile, _sessionAction.Result, ref _parts);
						}
					}
					// Written for every result. Example: Boss01 in Normal mode gives
					// "Boss01Normal_Win"; any non-win, including an exit, is recorded as Lose.
					ProfileManager.Instance.Profile.LastSessionResult = (_ls.LevelKey + _ls.Mode)
						+ "_" + (_sessionAction.Result != GameStates.Win ? "Lose" : "Win");

					// The like-offer counter is active only after Level06 Normal has been won and
					// the earlier check reported that the page is not liked.
					if(!ProfileManager.Instance.Profile.CheckFlag(FlagProperties.UserLikedFacebookPage)
					   && ProfileManager.Instance.Profile.GetStoryLevel("Level06" + GameModes.Normal).Wins > 0
					   && _likeRequestResult == FacebookManager.LikeInformation.NotLikes)
					{
						int orgFbLikeCounter = ProfileManager.Instance.Profile.Get<int>("FacebookLikeWinsCounter", 0);
						int currLikeCounter = orgFbLikeCounter;
					
						// The counter drops by one per win. At 0 the offer flag is set and the
						// counter restarts at 7, so the flag is set again after seven more wins;
						// the profile is written only if the value changed.
						if(currLikeCounter > 0)
						{
							if(_sessionAction.Result == GameStates.Win)
							{
								currLikeCounter = orgFbLikeCounter - 1;
							}
						}
						else
						{
							ProfileManager.Instance.Profile.SetFlag(FlagProperties.ShowFacebookLikeOffer, true);
							currLikeCounter = 7;
						}

						if(orgFbLikeCounter != currLikeCounter)
						{
							ProfileManager.Instance.Profile.Set("FacebookLikeWinsCounter", currLikeCounter);
						}
					}

					ContextOffersHelper.CheckTrigers(ProfileManager.Instance.Profile, _ls.LevelKey, _ls.Mode, _sessionAction.Result, ref _parts);

					// Built inside the try, so a failure while producing the payload is reported
					// as error 666 and Complete then skips saving.
					_profileToSave = ProfileStorage.Instance.GetSaveProfile(_parts, ProfileManager.Instance.Profile);
				}
				catch (Exception ex)
				{
					// Errors are recorded on the result instead of being thrown, and the task
					// still reaches Done.
					Exception = ex;
					Logger.LogWarning(ex.ToString());
					_result.Error = new ServerError { Id = 666, Message = ex.Message };
				}
			}
			else
			{
				_result.Error = new ServerError { Id = 101, Message = "Incorrect type of request" };
			}

			_taskStatus.Status = TaskStates.Done;
		}
		
		public void Complete()
		{
			try
			{
				// Saving and reporting run only when Do succeeded, which also means _ls and
				// _sessionAction are set.
				if (_result.Error == null)
				{
					if (_profileToSave != null) {
						// The second argument is true only when every profile part was marked.
						ProfileStorage.Instance.SaveProfile(_profileToSave, _parts == ProfileParts.All);
					} else {
						ProfileStorage.Instance.SaveCurrentProfile(_parts);
					}

					if (_ls.LevelSL.IsBossLevel)
					{
						GoogleAnaliticsBinding.ReportAttemptToKillBoss();
					}
					if (_reportFirstbossKillToAnalitics)
					{
						GoogleAnaliticsBinding.ReportFirstBossKilled();
					}

					if(StatisticManager.Exists)
					{
						var customValues = new Dictionary<string, string>();

						// Return is null for any non-win session, so zeros are sent.
						if(_result.Return != null)
						{
							customValues.Add("experience", _result.Return.TotalExp.ToString());
							customValues.Add("silver", _result.Return.TotalSilver.ToString());
							customValues.Add("stars", _receivedStars.ToString());
						}
						else
						{
							customValues.Add("experience", "0");
							customValues.Add("silver", "0");
							customValues.Add("stars", "0");
						}

						customValues.Add("towers", _sessionAction.TowersStringList);

						customValues.Add("magic", _sessionAction.MagicStringList);

						var levelName = StatisticManager.ConvertLevelKey(_sessionAction.LevelKey) + _sessionAction.Mode;
						
						if(_sessionAction.Result == GameStates.Win)
						{
							KongregateManager.SubmitStatistics("winlevel", 1);

							StatisticManager.Instance.SendCustomEvent("win", "Progress", "Campaign", levelName, "1", ProfileManager.Instance.Profile.Level.ToString(), customValues);
						}
						else
						{
							// Non-win results are tagged with their state name; Exit and Reset get
							// their own event category, and everything else is sent as loss.
							customValues["loss_reason"] = _sessionAction.Result.ToString();

							string lossCategory = "loss";
							switch (_sessionAction.Result)
							{
							case GameStates.Exit:
								lossCategory = "exit";
								break;
							case GameStates.Reset:
								lossCategory = "reset";
								break;
							}

							StatisticManager.Instance.SendCustomEvent(lossCategory, "Progress", "Campaign", levelName, "1", ProfileManager.Instance.Profile.Level.ToString(), customValues);

						}
					}

					if (_sessionAction.Result == GameStates.Win
						&& SyncManager.Instance != null
						&& SyncManager.Instance.CanSynchronize) {
						ProfileManager.Instance.SyncProfile();
					}

					if (SyncManager.Instance != null
						&& SyncManager.Instance.CanSendStatistics) {

						ProfileManager.Instance.SendStatistics(StatEventTypes.Session, _sessionAction);

						// Drains the queue that was filled while CollectStatistics was on; when
						// statistics cannot be sent, the queue is left as it is.
						while (AchieveHelper.AchieveStatistics.Count > 0) {
							var param = AchieveHelper.AchieveStatistics.Dequeue();
							ProfileManager.Instance.SendStatistics(StatEventTypes.AchieveGained, param);
						}
					}

					// Fires only on the first win of Boss04.
					if (_sessionAction.Result == GameStates.Win && _ls.LevelKey == "Boss04" && _ls.Wins == 1) {
						PlayhavenPlugin.SendContentRequest (PlayhavenPlugin.PlacementId.MAIN);
					}

				}
			}
			catch (Exception ex)
			{
				Logger.LogWarning(ex.ToString());
				Exception = ex;
				_result.Error = new ServerError { Id = 666, Message = ex.Message };
			}
			finally 
			{
				AchieveHelper.CollectStatistics = false;
				ProfileManager.Instance.Profile.UnlockNotification(true);
			}

			_taskStatus.Status = TaskStates.Complete;
		}
		
		public ITaskStatus GetTaskStatus()
		{
			return _taskStatus;
		}
		
		public Exception Exception { get; private set; }
		
		public object Return { get { return _result; } }

		/// <summary>
		/// Score starts from the level's base XP reward. The life bonus is a percent of base per
		/// remaining life, a flat percent is added for all 20 lives, and spare money above the sell
		/// pool divided by a preference is added to the total. Example: base 100, bonus 2, 20 lives
		/// and all-lives bonus 10 give a total of 150 and a lifeValue of 50. No repeat-win penalty
		/// applies.
		/// </summary>
		private SessionCalcedResult CalcScore(LevelStatistic ls, int lifeLeft, int primeLeft, int sellPool)
		{
			var result = new SessionCalcedResult();

			var maxLifes = 20;

			var basePrizeValue = ls.LevelSL.reward.rewardXP.baseXP;
			result.baseValue = basePrizeValue;
			result.lifeValue = basePrizeValue;
			result.totalValue = basePrizeValue;

			var lifeBonus = GlobalPreferences.ForceInstance.GetValue("ScoreBonus4SavedLife").ToFloat();
			result.lifeValue += basePrizeValue / 100f * lifeBonus * lifeLeft;
			result.totalValue += basePrizeValue / 100f * lifeBonus * lifeLeft;

			var allLifesBonus = GlobalPreferences.ForceInstance.GetValue("ScoreBonus4SavesAllLifes").ToFloat();
			if (lifeLeft == maxLifes)
			{
				result.lifeValue += basePrizeValue / 100f * allLifesBonus;
				result.totalValue += basePrizeValue / 100f * allLifesBonus;
			}

			var primeBonus = GlobalPreferences.ForceInstance.GetValue("ScoreBonus4SavedMoney").ToFloat();
			if (primeLeft > sellPool)
			{
				result.totalValue += (primeLeft - sellPool) / primeBonus;
			}

			result.lifeValue -= result.baseValue;
			return result;
		}

		/// <summary>
		/// Same shape as CalcScore but built from base money. It adds a one-time bonus on the first
		/// win, applies the repeat-win penalty to each part, and applies the silver talent modifier
		/// to the total only.
		/// </summary>
		private SessionCalcedResult CalcSilver(LevelStatistic ls, int lifeLeft)
		{
			var result = new SessionCalcedResult();
			
			var maxLifes = 20;

			float basePrizeValue = ls.LevelSL.reward.rewardMoney.baseMoney;

			if (ls.Wins == 1)
			{
				basePrizeValue += ls.LevelSL.reward.rewardMoney.bonus;
			}
			
			result.baseValue = basePrizeValue;
			result.lifeValue = basePrizeValue;
			result.totalValue = basePrizeValue;

			var lifeBonus = GlobalPreferences.ForceInstance.GetValue("silverBonus4SavedLife").ToFloat();
			result.lifeValue += basePrizeValue / 100f * lifeBonus * lifeLeft;
			result.totalValue += basePrizeValue / 100f * lifeBonus * lifeLeft;

			var allLifesBonus = GlobalPreferences.ForceInstance.GetValue("silverBonus4SavesAllLifes").ToFloat();
			if (lifeLeft == maxLifes)
			{
				result.lifeValue += basePrizeValue / 100f * allLifesBonus;
				result.totalValue += basePrizeValue / 100f * allLifesBonus;
			}

			result.baseValue = CalcPenalty(ls, result.baseValue);
			result.lifeValue = CalcPenalty(ls, result.lifeValue);
			result.totalValue = CalcPenalty(ls, result.totalValue);

			result.totalValue = BaseTalent.Instance.ModFloatType(result.totalValue, TalentsNameTypes.IncreaseSilverBonus, 0);

			result.lifeValue -= result.baseValue;
			return result;
		}

        /// <summary>
        /// Like CalcSilver for experience, but it also adds the spare-money bonus before the
        /// penalty, then applies the experience talent modifier to the total.
        /// </summary>
        private SessionCalcedResult CalcExp(LevelStatistic ls, int lifeLeft, int primeLeft, int sellPool)
		{
			var result = new SessionCalcedResult();

		    float basePrizeValue = ls.LevelSL.reward.rewardXP.baseXP;

			if (ls.Wins == 1)
			{
				basePrizeValue += ls.LevelSL.reward.rewardXP.bonus;
			}

            result.baseValue = basePrizeValue;
            result.lifeValue = basePrizeValue;
            result.totalValue = basePrizeValue;
			
			var maxLifes = 20;
			
			var lifeBonus = GlobalPreferences.ForceInstance.GetValue("xpBonus4SavedLife").ToFloat();
			result.lifeValue += basePrizeValue*(lifeBonus * lifeLeft / 100f);
			result.totalValue += basePrizeValue * (lifeBonus * lifeLeft / 100f);
			
			var allLifesBonus = GlobalPreferences.ForceInstance.GetValue("xpBonus4SavesAllLifes").ToFloat();
			if (lifeLeft == maxLifes)
			{
				result.lifeValue += basePrizeValue * (allLifesBonus / 100f);
				result.totalValue += basePrizeValue * (allLifesBonus / 100f);
			}
			
			if (primeLeft > sellPool)
			{
				var primeBonus = GlobalPreferences.ForceInstance.GetValue("xpBonus4SavedMoney").ToFloat();
				result.totalValue += (primeLeft - sellPool)  / primeBonus;
			}

            result.baseValue = CalcPenalty(ls, result.baseValue);
            result.lifeValue = CalcPenalty(ls, result.lifeValue);
            result.totalValue = CalcPenalty(ls, result.totalValue);

            result.totalValue = BaseTalent.Instance.ModFloatType(result.totalValue, TalentsNameTypes.IncreaseExpBonus, 0);

			result.lifeValue -= result.baseValue;
            return result;
	    }

		/// <summary>
		/// Cuts value by stepPenalty percent for each full stepWin wins beyond the first, never
		/// below 0. Example: stepWin 3, stepPenalty 20 and Wins 5 give 4/3, truncated to 1, so
		/// value * 0.8; with Wins 1 the value is unchanged.
		/// </summary>
		private float CalcPenalty(LevelStatistic ls, float value)
		{
			var step = GlobalPreferences.ForceInstance.GetValue("stepWin").ToFloat();
			var stepPenalty = GlobalPreferences.ForceInstance.GetValue("stepPenalty").ToFloat() / 100.0f;//% of step

			var numberOfWins = ls.Wins - 1; //since we count current win already
			var times = numberOfWins / step;

            return Mathf.Max(0, (value * (1 - (int)times * stepPenalty)));
		}
	
		/// <summary>
		/// 20 or more lives give 3 stars, 10 to 19 give 2, and fewer give 1, so a win always earns
		/// at least one star.
		/// </summary>
		private int CalcStars(int lifeLeft)
		{
			if (lifeLeft >= 20) 
			{
				return 3;
			} 
			else if (lifeLeft >= 10)
			{
				return 2;
			} 
			else 
			{
				return 1;
			}
		}
	}
}
