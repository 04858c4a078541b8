/*
 * Handles both steps of a talent purchase for the talent keyed by TalentAction.Param. It charges
 * the unlock or the buy price. On buy it also applies the talent's effect: the card limit is
 * recomputed, a deck slot is appended, or, for any other type, Card.ParamsVersion is bumped. Main
 * and Talents are always saved, plus the deck part that was grown. Statistics and an Open Graph
 * event follow. A missing talent gives error 401, a wrong type gives 101, and an exception gives
 * 666.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    /// <summary>
    /// A talent is unlocked first (status Unlock) and then bought (status Opened, level 1).
    /// par.Unlocked tells which step this request is.
    /// </summary>
    public class BuyTalentActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            var par = action as TalentAction;

            ReturnActionResult result = new ReturnActionResult { Type = action.Type };
            if (par != null)
            {
                Talent talent;

                if (ProfileManager.Instance.Profile.Talents.TryGetValue(par.Param, out talent))
                {
                    ProfileManager.Instance.Profile.LockNotification();
                    try
                    {
                        // AddMoney and the status change touch Main and Talents in both steps. The
                        // slot cases below add their deck part.
                        ProfileParts parts = ProfileParts.Main | ProfileParts.Talents;

                        if (!par.Unlocked)
                        {
                            // The unlock step charges unlockPrice in unlockCurrency and leaves
                            // Level unchanged.
                            ProfileHelper.AddMoney(-talent.TalentSL.unlockPrice, talent.TalentSL.unlockCurrency, ProfileManager.Instance.Profile);

                            talent.Status = TalentState.Unlock;

                            if (StatisticManager.Exists)
                            {
                                // The event item name is "Talent_" + talentKontagentType + "_" +
                                // minPlayerLevel. Gold is reported as Stars and any other currency
                                // as Silver.
                                StatisticManager.Instance.SendCustomEvent(EKontagentType.purchase.ToString(), talent.TalentSL.unlockCurrency != Currency.Gold ? ECurrency.Silver.ToString() : ECurrency.Stars.ToString(),  ECategory.TalentsUnlock.ToString(), "Talent_" + talent.TalentSL.talentKontagentType + "_" + talent.TalentSL.minPlayerLevel, talent.TalentSL.unlockPrice.ToString(),  ProfileManager.Instance.Profile.Level.ToString(), StatisticManager.GetProgressLevelDictionary());
                            }

                        }
                        else
                        {
                            ProfileHelper.AddMoney(-talent.TalentSL.price, talent.TalentSL.currency, ProfileManager.Instance.Profile);

                            talent.Status = TalentState.Opened;
                            talent.Level = 1;

                            switch (talent.TalentSL.type)
                            {
                                case TalentsNameTypes.ChangeCardLimit:
                                    {
                                        // The global "cardsLimit" value is passed through
                                        // ModFloatType for this talent type, and the cast
                                        // truncates it. For example, 35.7 becomes a CardLimit of
                                        // 35.
                                        float cardLimitF = GlobalPreferences.Instance.GetValue("cardsLimit").ToFloat();
                                        cardLimitF = BaseTalent.Instance.ModFloatType(cardLimitF, talent.TalentSL.type);
                                        ProfileManager.Instance.Profile.CardLimit = (int)cardLimitF;
                                    }
                                    break;
                                case TalentsNameTypes.Open5TowerSlot:
                                case TalentsNameTypes.Open6TowerSlot:
                                case TalentsNameTypes.Open7TowerSlot:
                                    {
                                        var slot = new DeckSlot(ProfileManager.Instance.Profile.CurrentCollection);
                                        // The new slot's index is the current count, so a deck
                                        // with slots 0 to 3 gets slot 4. Indices stay sequential
                                        // only while the keys run from 0 to Count-1.
                                        slot.Index = ProfileManager.Instance.Profile.TowerDeck.Count;
                                        slot.CardId = string.Empty;
                                        ProfileManager.Instance.Profile.TowerDeck.Add(slot.Index, slot);

                                        parts |= ProfileParts.TowerDeck;
                                    }
                                    break;
                                case TalentsNameTypes.Open2MagicSlot:
                                case TalentsNameTypes.Open3MagicSlot:
                                    {
                                        var slot = new DeckSlot(ProfileManager.Instance.Profile.CurrentCollection);
                                        slot.Index = ProfileManager.Instance.Profile.MagicDeck.Count;
                                        slot.CardId = string.Empty;
                                        ProfileManager.Instance.Profile.MagicDeck.Add(slot.Index, slot);

                                        parts |= ProfileParts.MagicDeck;
                                    }
                                    break;
                                default:
                                    {
                                        // Every other talent type only increments the static
                                        // Card.ParamsVersion counter, which is shared by all
                                        // cards.
                                        ++Card.ParamsVersion;
                                    }
                                    break;
                            }

                            if (SyncManager.Instance != null && SyncManager.Instance.CanSendStatistics)
                            {
                                ProfileManager.Instance.SendStatistics(StatEventTypes.TalentBuy, talent.Key);
                            }

                            //SendOpenGraphs
                            SharingProxy.SendOpenGraphEventForce( FacebookManager.OpenGraphEvents.BUY_TALENT, talent, null, null);

                            if (StatisticManager.Exists)
                            {
                                StatisticManager.Instance.SendCustomEvent(EKontagentType.purchase.ToString(), talent.TalentSL.currency != Currency.Gold ? ECurrency.Silver.ToString() : ECurrency.Stars.ToString(), ECategory.Talents.ToString(), "Talent_" + talent.TalentSL.talentKontagentType + "_" + talent.TalentSL.minPlayerLevel, talent.TalentSL.price.ToString(), ProfileManager.Instance.Profile.Level.ToString(), StatisticManager.GetProgressLevelDictionary());
                            }

                        }
                        // Both steps reach this save, with the parts gathered above.
                        ProfileStorage.Instance.SaveCurrentProfile(parts);
                    }
                    catch (Exception e)
                    {
                        result.Error = new ServerError { Id = 666, Message = e.Message };
                    }
                    finally
                    {
                        ProfileManager.Instance.Profile.UnlockNotification(true);
                    }
                }
                else
                {
                    result.Error = new ServerError { Id = 401, Message = "Talent not found" };
                }
            }
            else
            {
                result.Error = new ServerError { Id = 101, Message = "Incorrect type of request" };
            }

            return result;
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
    }
}
