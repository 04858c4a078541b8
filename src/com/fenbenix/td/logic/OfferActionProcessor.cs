/*
 * Grants the reward of the offer named by Param, "tegra" or "facebook". It creates that offer's
 * trigger card, generates cards from the trigger's CardSL parameter, marks each one as in the deck
 * and collects it into the profile. It then saves the touched parts and, when possible,
 * synchronises the profile.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;
namespace com.fenbenix.td.logic
{
    public class OfferActionProcessor : IActionProcessor
    {
        #region IActionProcessor implementation

        public object Process(ServerAction action)
        {
            ReturnActionResult result = new ReturnActionResult()
            {
                Type = ServerActionTypes.Offer
            };

            ParamAction paramAction = action as ParamAction;
            if (paramAction != null)
            {
                try
                {
                    ProfileParts parts = ProfileParts.Main;
                    Card card = null;
                    if (paramAction.Param == "tegra")
                    {
                        // Only the tegra offer clears its profile flag; the facebook branch leaves
                        // flags untouched.
                        ProfileManager.Instance.Profile.SetFlag(FlagProperties.TegraOffer, false);
                        card = ProfileHelper.CreateCard(ResourceManager.Instance.ContextOffers.tegraTrigger.cardKey);
                    }
                    else if (paramAction.Param == "facebook")
                    {
                        card = ProfileHelper.CreateCard(ResourceManager.Instance.ContextOffers.facebookTrigger.cardKey);
                    }
                    // Any other Param, or a trigger for which CreateCard yields null, ends up here
                    // and becomes error 101 with this message.
                    if (card == null)
                    {
                        throw new Exception("Unknown action param");
                    }
                    Card[] cards = ProfileHelper.GenerateCards((int)card.Params.CardSL.param);
                    // Marking the trigger card's key as a completed tutorial step changes the
                    // TutorialSteps part, so that part joins the save.
                    parts |= ProfileParts.TutorialSteps;
                    ProfileManager.Instance.Profile.SetComleteTutorial(card.Key.ToString(), true);
                    foreach (Card crd in cards)
                    {
                        crd.Status = FlagsHelper.SetBit(crd.Status, CardStatusFlags.InDeck);
                        ProfileHelper.CollectCard(crd, ProfileManager.Instance.Profile, card.Key.ToString(), false, ref parts);
                    }
                    ProfileStorage.Instance.SaveCurrentProfile(parts);
                    // Sync runs only after the local save, and only when a SyncManager exists and
                    // allows it.
                    if (SyncManager.Instance != null && SyncManager.Instance.CanSynchronize)
                    {
                        ProfileManager.Instance.SyncProfile();
                    }
                }
                catch (Exception ex)
                {
                    result.Error = new ServerError() { Id = 101, Message = ex.Message };
                }
            }
            else
            {
                result.Error = new ServerError() { Id = 101, Message = "Incorrect type of request" };
            }

            return result;
        }

        public ITask StartProcess(ServerAction action)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
