/*
 * Resolves the profile's CurrentOffer according to ParamAction.Param. "collected" grants the
 * offer's generated cards, while "postponed" and "canceled" dismiss the offer. Each of these
 * branches clears CurrentOffer, records the tutorial step named after the card key, removes the
 * card from the context shop if it is a context offer, and saves the accumulated parts. Collected
 * and postponed also set the offer state and sync, and canceled does neither. Any other Param
 * still parses CurrentOffer but saves nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class ContextOfferActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            ReturnActionResult result = new ReturnActionResult { Type = ServerActionTypes.ContextOffer };
            var par = (action as ParamAction);

            if (par != null)
            {
                ProfileManager.Instance.Profile.LockNotification();
                try
                {
                    // The flag starts at Main, and the helpers below add their parts through ref
                    // before the save.
                    ProfileParts flag = ProfileParts.Main;

                    // This parse runs before any branch. An empty or unknown CurrentOffer makes
                    // Enum.Parse throw, which is reported as error 666 with nothing changed.
                    var currentOffer = (Cards)Enum.Parse(typeof(Cards), ProfileManager.Instance.Profile.CurrentOffer);

                    if (par.Param == "collected")
                    {
                        var cardCollection = ProfileManager.Instance.Profile.BufferCollection;
                        // An existing buffered copy of the offer card is preferred and removed,
                        // which adds BufferCollection to the flag. Otherwise a fresh card is
                        // created, and the buffer is left untouched.
                        Card card = cardCollection.Values.FirstOrDefault(c => c.Key == currentOffer);
                        if (card != null)
                        {
                            cardCollection.Remove(card.Id);
                            flag |= ProfileParts.BufferCollection;
                        }
                        else card = ProfileHelper.CreateCard(currentOffer);

                        ProfileManager.Instance.Profile.SetFlag(FlagProperties.AlreadyBoughtSomething, true);

                        // The number of cards comes from the offer card's Params.Param, truncated
                        // by the cast, so 3.0 generates 3 cards. Each card is marked FirstSeen and
                        // collected with the offer card key as its source.
                        Card[] cards = ProfileHelper.GenerateCards((int)card.Params.Param);
                        foreach (var c in cards)
                        {
                            c.Status = FlagsHelper.SetBit(c.Status, CardStatusFlags.FirstSeen);
                            ProfileHelper.CollectCard(c, ProfileManager.Instance.Profile, card.Key.ToString(), false, ref flag);
                        }

                        ProfileManager.Instance.Profile.CurrentOffer = string.Empty;
                        // The third argument is true here and false for postponed, and this is the
                        // only difference between the two offer state updates.
                        ContextOffersHelper.ChangeOfferState(ProfileManager.Instance.Profile, card.Key, true, ref flag);

                        flag |= ProfileParts.TutorialSteps;
                        // The tutorial step is marked complete (true) for collected and postponed
                        // but set to false for canceled.
                        ProfileManager.Instance.Profile.SetComleteTutorial(card.Key.ToString(), true);

                        if (ContextOffersHelper.IsContextOffer(card.Key))
                        {
                            ContextOffersHelper.ContextShopRemove(ProfileManager.Instance.Profile, card, ref flag);
                        }

                        ProfileStorage.Instance.SaveCurrentProfile(flag);

                        if (SyncManager.Instance != null && SyncManager.Instance.CanSynchronize)
                        {
                            ProfileManager.Instance.SyncProfile();
                        }
                    }
                    else if (par.Param == "postponed")
                    {
                        // A card is created only to get its key and context shop entry. Nothing is
                        // added to the player's collection here.
                        Card card = ProfileHelper.CreateCard(currentOffer);
                        ProfileManager.Instance.Profile.CurrentOffer = string.Empty;
                        ContextOffersHelper.ChangeOfferState(ProfileManager.Instance.Profile, card.Key, false, ref flag);

                        flag |= ProfileParts.TutorialSteps;
                        ProfileManager.Instance.Profile.SetComleteTutorial(card.Key.ToString(), true);

                        if (ContextOffersHelper.IsContextOffer(card.Key))
                        {
                            ContextOffersHelper.ContextShopRemove(ProfileManager.Instance.Profile, card, ref flag);
                        }

                        ProfileStorage.Instance.SaveCurrentProfile(flag);
                        if (SyncManager.Instance != null && SyncManager.Instance.CanSynchronize)
                        {
                            ProfileManager.Instance.SyncProfile();
                        }
                    }
                    else if (par.Param == "canceled")
                    {
                        // Canceling skips ChangeOfferState and SyncProfile and only clears the
                        // offer, the tutorial step and the shop entry.
                        Card card = ProfileHelper.CreateCard(currentOffer);
                        ProfileManager.Instance.Profile.CurrentOffer = string.Empty;

                        flag |= ProfileParts.TutorialSteps;
                        ProfileManager.Instance.Profile.SetComleteTutorial(card.Key.ToString(), false);

                        if (ContextOffersHelper.IsContextOffer(card.Key))
                        {
                            ContextOffersHelper.ContextShopRemove(ProfileManager.Instance.Profile, card, ref flag);
                        }

                        ProfileStorage.Instance.SaveCurrentProfile(flag);
                    }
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
