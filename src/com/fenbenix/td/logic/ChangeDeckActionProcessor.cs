/*
 * For a DeckAction, saves the TowerDeck part if the action contains the Tower category and the
 * MagicDeck part if it contains Magic. When both are present, these are two separate saves. Any
 * other action type gets error 101. With no catch, save exceptions reach the caller.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using com.fenbenix.td.utils.multithreading;

namespace com.fenbenix.td.logic
{
    public class ChangeDeckActionProcessor : IActionProcessor
    {
        public object Process(ServerAction action)
        {
            DeckAction par = action as DeckAction;
            ReturnActionResult result = new ReturnActionResult { Type = ServerActionTypes.ChangeDeck };
            if (par != null)
            {
                if (par.ContainsCategory(CardCategories.Tower)) ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.TowerDeck);
                if (par.ContainsCategory(CardCategories.Magic)) ProfileStorage.Instance.SaveCurrentProfile(ProfileParts.MagicDeck);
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
