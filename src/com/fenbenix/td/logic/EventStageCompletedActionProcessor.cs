/*
 * Grants the rewards for finishing a stage of an event level. Fixed reward cards and cards
 * generated from the stage's drop group are each created anew, tagged with the level key and mode
 * as their source, and added to the profile's buffer collection. The touched parts are then saved,
 * and the number of added cards is returned as a string. Only synchronous Process is supported.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.level;
using com.fenbenix.td.model;
using com.fenbenix.td.resource;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
  /// <summary>
  /// Обработка завершения стадии крипикоша. 
  /// </summary>
  public class EventStageCompletedActionProcessor : IActionProcessor
  {
    public EventStageCompletedActionProcessor()
    {
    }

    public object Process(ServerAction action)
    {
      StageAction stageAction = action as StageAction;
      var result = new ReturnActionResult();

      // The result type is fixed regardless of the incoming action's type.
      result.Type = ServerActionTypes.EventStageCompleted;
      if (stageAction != null)
      {
        ProfileParts parts = ProfileParts.None;
        // Buffer notifications stay locked for all additions and are released in finally, even on
        // failure.
        ProfileManager.Instance.Profile.BufferCollection.LockNotification();
        int cardsCount = 0;
        try
        {
          LevelStatistic ls = ProfileManager.Instance.Profile.GetStoryLevel(stageAction.LevelKey + stageAction.Mode);
          // StageIndex indexes the stages directly; an out-of-range index throws and becomes error
          // 666.
          RewardSL rewardSL = ls.LevelSL.stages[stageAction.StageIndex].reward;
          if (rewardSL.rewardCards != null && rewardSL.rewardCards.Length > 0)
          {
            for (int i = 0; i < rewardSL.rewardCards.Length; i++)
            {
              Card card = ProfileHelper.CreateCard(rewardSL.rewardCards[i]);
              card.Source = ls.LevelKey + ls.Mode;
              ProfileManager.Instance.Profile.BufferCollection.Add(card.Id, card);
              parts |= ProfileParts.BufferCollection;
              cardsCount++;
            }
          }
          if (rewardSL.rewardDrop != null && rewardSL.rewardDrop.rg > 0)
          {
            // Generated cards supply only keys; CreateCard builds a fresh card for each.
            var newCards = ProfileHelper.GenerateCards(rewardSL.rewardDrop.rg);
            foreach (var newCard in newCards)
            {
              var card = ProfileHelper.CreateCard(newCard.Key);
              card.Source = ls.LevelKey + ls.Mode;
              ProfileManager.Instance.Profile.BufferCollection.Add(card.Id, card);
              parts |= ProfileParts.BufferCollection;
              cardsCount++;
            }
          }

          // When no card was added, parts is still None here.
          ProfileStorage.Instance.SaveCurrentProfile(parts);
          // For example, two fixed cards plus three generated ones return "5".
          result.Return = cardsCount.ToString();
        }
        catch (Exception ex)
        {
          result.Error = new ServerError() { Id = 666, Message = ex.Message };
        }
        finally
        {
          ProfileManager.Instance.Profile.BufferCollection.UnlockNotification(true);
        }
      }
      else
      {
        result.Error = new ServerError() { Id = 101, Message = "Incorrect type of request" };
      }
      return result;
    }

    public ITask StartProcess( ServerAction action )
    {
      throw new NotSupportedException();
    }
  }
}
