/*
 * Handles one finished survival stage: it reads that stage's drop group from the level config,
 * replaces the profile's Loot with loot created from it, and saves the Main part. Notifications
 * are locked during the update, and only the synchronous Process path is supported.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class SurvivalStageCompletedActionProcessor : IActionProcessor
    {
        public SurvivalStageCompletedActionProcessor()
        {
        }

        public object Process(ServerAction action)
        {
            StageAction stageAction = action as StageAction;
            ReturnActionResult result = new ReturnActionResult {Type = ServerActionTypes.SurvivalStageCompleted};
            if (stageAction != null)
            {
                ProfileManager.Instance.Profile.LockNotification();
                try
                {
                    LevelStatistic ls = ProfileManager.Instance.Profile.GetLevelStatistic( stageAction.LevelKey, stageAction.Mode );
                    // A StageIndex outside the stages array throws here and becomes error 666
                    // below.
                    int survivalRg = ls.LevelSL.stages[stageAction.StageIndex].reward.rewardDrop.rg;

                    // This assignment replaces any Loot already held by the profile.
                    ProfileManager.Instance.Profile.Loot = ProfileHelper.CreateLoot( survivalRg, LootTypes.LootGame, false, ls.LevelKey + ls.Mode );

                    ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
                }
                catch (Exception ex)
                {
                    Logger.LogError(ex.ToString());
                    result.Error = new ServerError { Id = 666, Message = ex.Message };
                }
                finally
                {
                    // Always runs, so the lock taken above is released even on failure.
                    ProfileManager.Instance.Profile.UnlockNotification(true);
                }
            }
            else
            {
                result.Error = new ServerError {Id = 101, Message = "Incorrect type of request"};
            }
            return result;
        }

        public ITask StartProcess( ServerAction action )
        {
            // Only Process is supported; the task-based path always throws.
            throw new NotSupportedException();
        }
    }
}
