/*
 * Declares a product record whose fields, price included, are all strings, and a list of context
 * triggers with explicit numbers from 0 to 10, so each trigger keeps its number even if the
 * members are reordered.
 */
using UnityEngine;

namespace com.fenbenix.td.appstore
{
    public struct AppStoreProduct
    {
        public string productID;
        public string price;
        public string priceLocale;
        public string localizedDescription;
        public string localizedTitle;
        public string currencyCode;
    }

    public enum ContextTriggerTypes
    {
        FirstPlay = 0,
        StoryWins = 1,
        RandomWins = 2,
        StoryDefeats = 3,
        RandomDefeats = 4,
        FacebookLogin = 5,
        SeqStoryWins = 6,
        SeqRandomWins = 7,
        SeqStoryDefeats = 8,
        SeqRandomDefeats = 9,
        CardCollected = 10
    }
}
