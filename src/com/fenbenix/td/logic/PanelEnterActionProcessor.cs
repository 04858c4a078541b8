/*
 * Records that the client opened a panel named by Param. Most cases clear a "new" flag or mark a
 * tutorial step done, then save only the profile part they touched. LevelSelectPanel advances
 * story and grind level states, ContextOfferPanel declines the current offer, and RatePanel resets
 * its win counter. An unknown panel name matches no case and returns a result with no error and no
 * changes.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;
namespace com.fenbenix.td.logic
{
    public class PanelEnterActionProcessor : IActionProcessor
    {
        #region IActionProcessor implementation

        public object Process(ServerAction action)
        {
            ParamAction paramAction = action as ParamAction;
            ReturnActionResult result = new ReturnActionResult()
            {
                Type = ServerActionTypes.PanelEnter
            };

            if (paramAction != null)
            {
                // Matching is an exact, case-sensitive comparison against the panel names below.
                switch (paramAction.Param)
                {
                    case "CollectionPanel":
                        CollectionPanelEnter();
                        break;
                    case "LevelUpPanel":
                        LevelUpPanelPanelEnter();
                        break;
                    case "ShopPanel":
                        ShopPanelEnter();
                        break;
                    case "TalentsPanel":
                        TalentsPanelEnter();
                        break;
                    case "LevelSelectPanel":
                        LevelSelectPanelEnter(result);
                        break;
                    case "HardmodeOpenedPanel":
                        ProfileManager.Instance.Profile.SetComleteTutorial("HardmodeOpened", true);
                        ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.TutorialSteps);
                        break;
                    case "SurvivalOpenedPanel":
                        ProfileManager.Instance.Profile.SetComleteTutorial("SurvivalOpened", true);
                        ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.TutorialSteps);
                        break;
                    case "NewCardsPanel":
                        ProfileManager.Instance.Profile.SetComleteTutorial("NewCardsAvailable", true);
                        ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.TutorialSteps);
                        break;
                    case "FacebookOfferPanel":
                        ProfileManager.Instance.Profile.SetFlag(FlagProperties.FacebookOffer, false);
                        ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
                        break;
                    case "ContextOfferPanel":
                        // Declining starts from the Main part; ChangeOfferState and
                        // ContextShopUpdate can add parts through ref before the single save.
                        ProfileParts parts = ProfileParts.Main;
                        // With no current offer the steps below are skipped, but CurrentOffer is
                        // still reset and Main is saved.
                        if (ProfileManager.Instance.Profile.CurrentOffer != string.Empty)
                        {
                            ContextOffersHelper.ChangeOfferState(ProfileManager.Instance.Profile, ProfileManager.Instance.Profile.CurrentOffer, false, ref parts);
                            if (StatisticManager.Exists)
                            {
                                // The decline event is sent only when a StatisticManager exists,
                                // and while the offer key is still set.
                                StatisticManager.Instance.SendCustomEvent("decline", "Monetization", "Offer", ProfileManager.Instance.Profile.CurrentOffer, "0",
                                                                          ProfileManager.Instance.Profile.Level.ToString(), StatisticManager.GetProgressLevelDictionary());
                            }
                            string card = ProfileManager.Instance.Profile.CurrentOffer;
                            if (ContextOffersHelper.IsContextOffer(card))
                            {
                                // The offer key must be a member name of Cards here, since
                                // Enum.Parse throws otherwise.
                                Cards cardKey = (Cards)Enum.Parse(typeof(Cards), ProfileManager.Instance.Profile.CurrentOffer);
                                Card instance = ProfileHelper.CreateCard(cardKey);
                                ContextOffersHelper.ContextShopUpdate(ProfileManager.Instance.Profile, instance, ref parts);
                            }
                        }
                        // Cleared in every ContextOfferPanel visit, including when it was already
                        // empty.
                        ProfileManager.Instance.Profile.CurrentOffer = string.Empty;
                        ProfileStorage.Instance.SaveCurrentProfile(parts);
                        break;
                    case "RatePanel":
                        ProfileManager.Instance.Profile.Set("RateWinsCounter", 0);
                        ProfileManager.Instance.Profile.SetFlag(FlagProperties.Rate, false);
                        ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
                        break;
                    case "FacebookLikeOffer":
                        ProfileManager.Instance.Profile.SetFlag(FlagProperties.ShowFacebookLikeOffer, false);
                        ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
                        break;
                }
            }
            else
            {
                result.Error = new ServerError() { Id = 101, Message = "Incorrect type of request" };
            }

            // Only LevelSelectPanel turns exceptions into an error result; in the other cases they
            // leave Process, and MockServer.Update reports them through Done.
            return result;
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Helpers
        /// <summary>
        /// These four helpers each clear one "new" flag and save Main, plus the Talents part in the
        /// talents case.
        /// </summary>
        private void CollectionPanelEnter()
        {
            ProfileManager.Instance.Profile.SetFlag(FlagProperties.NewCollection, false);
            ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
        }

        private void LevelUpPanelPanelEnter()
        {
            ProfileManager.Instance.Profile.SetFlag(FlagProperties.LevelUp, false);
            ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
        }

        private void ShopPanelEnter()
        {
            ProfileManager.Instance.Profile.SetFlag(FlagProperties.NewShop, false);
            ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main);
        }

        private void TalentsPanelEnter()
        {
            ProfileManager.Instance.Profile.SetFlag(FlagProperties.NewTalents, false);
            foreach (Talent talent in ProfileManager.Instance.Profile.Talents.Values)
            {
                // Only talents still in Unlock move to Opened; other states are kept.
                if (talent.Status == TalentState.Unlock)
                {
                    talent.Status = TalentState.Opened;
                }
            }
            ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main | ProfileParts.Talents);
        }

        /// <summary>
        /// Advances level states one step per visit: a New story level becomes Opened, and an
        /// Opened level with at least one win becomes Done. Example: a New level with 2 wins needs
        /// two visits, New to Opened and then Opened to Done, because the else-if never applies
        /// both steps in one pass.
        /// </summary>
        private void LevelSelectPanelEnter(ReturnActionResult result)
        {
            // Notifications stay locked across both loops and saves and are unlocked in finally,
            // also when an exception becomes error 666.
            ProfileManager.Instance.Profile.LockNotification();
            try
            {
                foreach (LevelStatistic stats in ProfileManager.Instance.Profile.StoryLevels.Values)
                {
                    if (stats.Status == (int)LevelStatisticStates.New)
                    {
                        stats.Status = (int)LevelStatisticStates.Opened;
                    }
                    else if (stats.Status == (int)LevelStatisticStates.Opened && stats.Wins > 0)
                    {
                        stats.Status = (int)LevelStatisticStates.Done;
                    }
                }
                ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.Main | ProfileParts.StoryLevels);
                // Every grind level is set to Done whatever its state; GrindStatistics is saved
                // only when there is at least one grind level.
                if (ProfileManager.Instance.Profile.Grinds.Count > 0)
                {
                    foreach (LevelStatistic stats in ProfileManager.Instance.Profile.Grinds.Values)
                    {
                        stats.Status = (int)LevelStatisticStates.Done;
                    }
                    ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.GrindStatistics);
                }
            }
            catch (Exception ex)
            {
                result.Error = new ServerError() { Id = 666, Message = ex.Message };
            }
            finally
            {
                ProfileManager.Instance.Profile.UnlockNotification(true);
            }
        }
        #endregion
    }
}
