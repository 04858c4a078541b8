/*
 * Requests changes to deck slots under the fixed type ChangeDeck. Each SlotChange names a card
 * category, a slot index and a card id. One constructor wraps a single change in a one-element
 * array, and the others take any number. ContainsCategory lets callers test whether an action
 * touches a given category.
 */
using System.Xml.Serialization;
using com.fenbenix.td.core;
using JsonFx.Json;

namespace com.fenbenix.td.transaction
{
    public class SlotChange
    {
        [JsonName("category")]
        [XmlAttribute("category")]
        public CardCategories Category { get; set; }

        [XmlAttribute("slotIndex")]
        [JsonName("slotIndex")]
        public int SlotIndex { get; set; }

        [JsonName("cardId")]
        [XmlAttribute("cardId")]
        public string CardId { get; set; }

        public override string ToString()
        {
            return string.Format("[SlotChange: Category={0}, SlotIndex={1}, CardId={2}]", Category, SlotIndex, CardId);
        }
    }

    [XmlRoot("action")]
    public class DeckAction : ServerAction
    {
        public DeckAction()
        {}

        /// <summary>
        /// Example: (key, c, 2, "id7") gives SlotChanges with one entry that puts "id7" in slot 2.
        /// </summary>
        public DeckAction(string sessionKey, CardCategories category, int slotIndex, string cardId) :
            base(ServerActionTypes.ChangeDeck, sessionKey)
        {
            SlotChanges = new[] { 
                    new SlotChange {
                        Category = category,
                        CardId = cardId,
                        SlotIndex = slotIndex
                    }
                };
        }

        public DeckAction(string sessionKey, params SlotChange[] slots) :
            base(ServerActionTypes.ChangeDeck, sessionKey)
        {
            SlotChanges = slots;
        }
        
        public DeckAction(params SlotChange[] slots) :
            this(string.Empty, slots)
        {
        }

        /// <summary>
        /// In XML this is a "changes" element with one "slot" child per entry, and each change's
        /// fields are attributes.
        /// </summary>
        [XmlArray("changes")]
        [XmlArrayItem("slot")]
        [JsonName("changes")]
        public SlotChange[] SlotChanges { get; set; }

        /// <summary>
        /// A linear scan that returns true at the first entry whose category matches. A null or
        /// empty array gives false.
        /// </summary>
        public bool ContainsCategory(CardCategories category)
        {
            if (SlotChanges == null || SlotChanges.Length == 0)
                return false;

            foreach (var item in SlotChanges)
            {
                if (item.Category == category)
                    return true;
            }
            return false;
        }

        public override string ToString()
        {
            return string.Format("[DeckAction: SlotChangesCount={0}]", SlotChanges == null ? "null" : SlotChanges.Length.ToString());
        }
    }
}
