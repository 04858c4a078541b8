#define OFFERS_LOG

using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.appstore;
using com.fenbenix.td.core;
using com.fenbenix.td.level;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.logic
{
  public static class ContextOffersHelper
  {
    private static List<Cards> m_contextOfferList;
    private static List<Cards> contextOfferList
    {
      get
      {
        if (m_contextOfferList == null)
        {
          m_contextOfferList = new List<Cards>();
          ResourceManager manager = ResourceManager.Instance;
          if (manager != null && manager.ContextOffers != null && manager.ContextOffers.offers != null)
          {
            for (int i = 0; i < manager.ContextOffers.offers.Length; ++i)
            {
              OfferSL offer = manager.ContextOffers.offers[i];
              if (offer.cardKey != Cards.Booster_tegra && offer.cardKey != Cards.Booster_facebook)
                m_contextOfferList.Add(offer.cardKey);
            }
          }
        }
        return m_contextOfferList;
      }
    }

    public static bool IsContextOffer(this Cards booster)
    {
      return contextOfferList.Contains(booster);
    }

    public static bool IsContextOffer(string booster)
    {
      foreach (Cards card in contextOfferList)
        if (card.ToString() == booster)
          return true;

      return false;
    }

    public static void ChangeOfferState(Profile profile, string key, bool buy, ref ProfileParts parts)
    {
      Cards card = Cards.None;
      try { card = (Cards)System.Enum.Parse(typeof(Cards), key); }
      catch(Exception ex) { UnityEngine.Debug.LogWarning("ChangeOfferState " + ex.ToString()); card = Cards.None; }
      if (card != Cards.None)
        ChangeOfferState(profile, card, buy, ref parts);
    }

    public static void ChangeOfferState(Profile profile, Cards key, bool buy, ref ProfileParts parts)
    {
      OfferSL offerSL = ResourceManager.Instance.ContextOffers.GetOfferByKey(key);
      if (offerSL != null && offerSL.lifetime >= 0)
      {
        parts |= ProfileParts.Offers;
        OfferState os;
        if (!profile.Offers.OfferStates.TryGetValue(offerSL.cardKey, out os))
        {
          os = new OfferState()
          {
            Key = offerSL.cardKey,
            BuyCount = profile.IsComletedTutorial(offerSL.cardKey.ToString()) ? 1 : 0,
          };
          profile.Offers.OfferStates.Add(os.Key, os);
        }
        if (buy)
          os.BuyCount++;

        if (os.BuyCount >= offerSL.maxBuyCount)
        {
          os.AgeCounter = int.MaxValue;
          os.Off = true;
        }
        else
        {
          os.AgeCounter = buy ? -offerSL.cooldownAfterBuy : -offerSL.cooldown ;
          os.Off = true;
        }
      }
    }

    private static void CheckLastLoginDay(Profile profile, ref ProfileParts parts)
    {
      long today = DateTime.UtcNow.ToUnixTimeDays();
      if (today > profile.Offers.LastLoginDay)
      {
        parts |= ProfileParts.Offers;
        profile.Offers.LastLoginDay = today;

        bool alreadyBuy = profile.CheckFlag(FlagProperties.AlreadyBoughtSomething);
        var states = profile.Offers.OfferStates.Values;
        foreach (OfferState os in states)
        {
          if (os.AgeCounter == int.MaxValue)
          {
            os.Off = true;
            continue;
          }

          os.AgeCounter++;
          if (os.AgeCounter >= 0)
          {
            if (os.AgeCounter <= (os.BuyCount <= 0 ? os.OfferSL.lifetime : os.OfferSL.lifetimeAfterBuy) * (alreadyBuy ? os.OfferSL.lifetimeBonus : 1.0f))
              os.Off = false;
            else
              os.Off = true;
          }
          else
            os.Off = true;
        }
      }
    }

    private static void UpdateCounters(Profile profile, bool storyMode, GameStates sessionResult, ref ProfileParts parts)
    {
      if (profile.Offers != null)
      {
        parts |= ProfileParts.Offers;
        if (sessionResult == GameStates.Win)
          if (storyMode)
            profile.Offers.ResetTriggerCounters(tc => tc.Name.Contains("SeqStoryDefeats"));
          else
            profile.Offers.ResetTriggerCounters(tc => tc.Name.Contains("SeqRandomDefeats"));
        else
          if (storyMode)
            profile.Offers.ResetTriggerCounters(tc => tc.Name.Contains("SeqStoryWins"));
          else
            profile.Offers.ResetTriggerCounters(tc => tc.Name.Contains("SeqRandomWins"));
      }
    }

    private static string GetOffer(Profile profile, ContextOfferTrigger tr)
    {
      Cards cardKey = Cards.None;
      if (profile.CheckFlag(FlagProperties.AlreadyBoughtSomething) || tr.chance >= 100 || SystemRandom.Range(0, 100) <= tr.chance)
      {
        if (tr.rg > 0)
        {
          Card[] cards = ProfileHelper.GenerateCards(tr.rg);
          if (cards.Length > 0)
            cardKey = cards[0].Key;
        }
        else
        { 
          CardResource cardResource = ResourceManager.Instance.CardResources[tr.cardKey];
          if (cardResource.CardSL.dropUnlock == null || cardResource.CardSL.dropUnlock.Confirm(ProfileManager.Instance.Profile))
            cardKey = tr.cardKey;
        }
      }
      if (cardKey != Cards.None)
        return cardKey.ToString();
      return string.Empty;
    }

    private static void UpdateTriggerState(ContextOfferTrigger tr, Profile profile, ref bool done)
    {
      if (profile.Offers != null && profile.Offers.IncTriggerCounter(tr) >= tr.count)
      {
        profile.Offers.ResetTriggerCounter(tr);
        if (!done)
        {
          profile.CurrentOffer = GetOffer(profile, tr);
          done = true;
        }
      }
    }

    private static void CheckTriggerState(ContextOfferTrigger tr, Profile profile, GameStates sessionResult, bool storyMode, LevelStatistic storyLevel, ref bool done)
    {
      if (tr.StartLevelIndex <= storyLevel.LevelSL.index && storyLevel.LevelSL.index <= tr.EndLevelIndex)
      {
        if (tr.type == ContextTriggerTypes.FirstPlay && storyMode && storyLevel.GamesCount == 1)
        {
          profile.CurrentOffer = GetOffer(profile, tr);
          done = true;
        }
        else if (tr.type == ContextTriggerTypes.StoryWins && storyMode && sessionResult == GameStates.Win)
          UpdateTriggerState(tr, profile, ref done);
        else if (tr.type == ContextTriggerTypes.StoryDefeats && storyMode && sessionResult != GameStates.Win)
          UpdateTriggerState(tr, profile, ref done);
        else if (tr.type == ContextTriggerTypes.RandomWins && !storyMode && sessionResult == GameStates.Win)
          UpdateTriggerState(tr, profile, ref done);
        else if (tr.type == ContextTriggerTypes.RandomDefeats && !storyMode && sessionResult != GameStates.Win)
          UpdateTriggerState(tr, profile, ref done);

        else if (tr.type == ContextTriggerTypes.SeqStoryWins && storyMode && sessionResult == GameStates.Win)
          UpdateTriggerState(tr, profile, ref done);
        else if (tr.type == ContextTriggerTypes.SeqStoryDefeats && storyMode && sessionResult != GameStates.Win)
          UpdateTriggerState(tr, profile, ref done);
        else if (tr.type == ContextTriggerTypes.SeqRandomWins && !storyMode && sessionResult == GameStates.Win)
          UpdateTriggerState(tr, profile, ref done);
        else if (tr.type == ContextTriggerTypes.SeqRandomDefeats && !storyMode && sessionResult != GameStates.Win)
          UpdateTriggerState(tr, profile, ref done);
      }
    }

    public static void CheckTrigers(Profile profile, string levelKey, GameModes mode, GameStates sessionResult, ref ProfileParts parts)
    {
      CheckLastLoginDay(profile, ref parts);
      bool done = !String.IsNullOrEmpty(profile.CurrentOffer);

      LevelStatistic storyLevel = profile.StoryLevels[levelKey + (mode.IsRandom() ? GameModes.Normal.ToString() : mode.ToString())];

      ContextOffersSL cfgOffers = ResourceManager.Instance.ContextOffers;
      if (cfgOffers != null && cfgOffers.triggers != null)
      {
        foreach (ContextOfferTrigger tr in cfgOffers.triggers)
          CheckTriggerState(tr, profile, sessionResult, !mode.IsRandom(), storyLevel, ref done);
      }
      UpdateCounters(profile, !mode.IsRandom(), sessionResult, ref parts);
    }

    public static void CheckCardTrigers(Profile profile, Card card, ref ProfileParts parts)
    {
      CheckLastLoginDay(profile, ref parts);
      if (!String.IsNullOrEmpty(profile.CurrentOffer))
        return;

      ContextOffersSL cfgOffers = ResourceManager.Instance.ContextOffers;
      if (cfgOffers != null && cfgOffers.triggers != null)
      {
        List<CardRarity> rarities = new List<CardRarity>() { CardRarity.Rarity, CardRarity.Unique };
        List<CardCategories> categories = new List<CardCategories>() { CardCategories.Magic, CardCategories.Tower, CardCategories.Enchant };

        LevelStatistic storyLevel = profile.StoryLevels[profile.ProgressLevel];

        foreach (ContextOfferTrigger tr in cfgOffers.triggers)
          if (tr.type == ContextTriggerTypes.CardCollected)
            if (tr.StartLevelIndex <= storyLevel.LevelSL.index && storyLevel.LevelSL.index <= tr.EndLevelIndex)
              if (rarities.Contains(card.Params.Rarity))
                if (tr.cardRarity == CardRarity.None || tr.cardRarity == card.Params.Rarity)
                  if (categories.Contains(card.Params.Category))
                    if (tr.cardCategory == CardCategories.None || tr.cardCategory == card.Params.Category)
                    {
                      profile.CurrentOffer = GetOffer(profile, tr);
                      parts |= ProfileParts.Main;
                      return;
                    }
      }
    }

    public static bool CheckFacebookTrigger(Profile profile, LevelStatistic ls)
    {
      return AndroidUtils.IsTvMode() && false;
    }

    public static bool CheckTegraTrigger(Profile profile, LevelStatistic ls)
    {
      if (Platforms.IsTegra
          && !profile.IsComletedTutorial(Cards.Booster_tegra.ToString())
          && ResourceManager.Instance.ContextOffers.tegraTrigger.levels.Contains(ls.LevelKey + ls.Mode))
      {
        profile.SetFlag(FlagProperties.TegraOffer, true);
        return true;
      }
      return false;
    }

    public static void CheckRateTrigger(Profile profile, GameStates resultState, ref ProfileParts parts)
    {
      if (resultState != GameStates.Win && profile.CheckFlag(FlagProperties.Rate))
        return;

      int level = GlobalPreferences.ForceInstance
                          .GetValue("rateLevelRestriction", "3")
                          .ToInt();

      if (profile.Level >= level)
      {
        if (!profile.IsComletedTutorial("FirstRate"))
        {
          parts |= ProfileParts.Main;
          parts |= ProfileParts.TutorialSteps;
          profile.SetComleteTutorial("FirstRate", true);
          profile.SetFlag(FlagProperties.Rate, true);
          profile.Set("RateWinsCounter", 0);
        }
        else
        {
          int winsCounter = profile.Get<int>("RateWinsCounter", 0);
          winsCounter++;

          int winsRestriction = GlobalPreferences.ForceInstance
                                                .GetValue("rateWinsRestriction", "4")
                                                .ToInt();
          if (winsCounter >= winsRestriction)
          {
            profile.SetFlag(FlagProperties.Rate, true);
            winsCounter = 0;
          }

          parts |= ProfileParts.Main;
          profile.Set("RateWinsCounter", winsCounter);
        }
      }
    }

    public static void ContextShopCheck(Profile profile, ref ProfileParts parts)
    {
      if (profile.ContextShopCheck())
        parts |= ProfileParts.Offers | ProfileParts.ContextShop;
    }

    public static void ContextShopUpdate(Profile profile, Card card, ref ProfileParts parts)
    {
      if (profile.ContextShopUpdate(card))
        parts |= ProfileParts.Offers | ProfileParts.ContextShop;
    }

    public static void ContextShopRemove(Profile profile, Card card, ref ProfileParts parts)
    {
      if (profile.ContextShopRemove(card))
        parts |= ProfileParts.ContextShop;
    }


#if OFFERS_LOG
    private static void Log(string message)
    {
      string kk = string.Empty;
      var kks        = ProfileManager.Instance.Profile.ContextShop.Values;
      foreach (var kk0 in kks)
        kk += kk0.Card.Key.ToString() + ", ";
      UnityEngine.Debug.LogError(message + "->" + kks.Count + "->" + kk); 
    }
#endif
  }
}
