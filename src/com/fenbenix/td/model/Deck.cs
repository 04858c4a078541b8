/*
 * A deck as an observable dictionary of slots keyed by int index. Each slot resolves its Card by
 * looking up CardId in a shared card collection. Deck passes that collection to every slot it
 * creates. It also caches an index-sorted view of the slots, which is invalidated on every change
 * notification.
 */
using System;
using System.Collections.Generic;
using com.fenbenix.objectmodel;
using com.fenbenix.td.resource;
using com.fenbenix.td.logic;
using System.Linq;

namespace com.fenbenix.td.model
{
	public class Deck : UpdatableDictionary<int, DeckSlot>
	{
		public Deck() : this( null ) { }
		/// <summary>
		/// "Index" is handed to the base dictionary as the slot property used for keys. The
		/// collection may be null, in which case slots never resolve a card.
		/// </summary>
		public Deck( UpdatableDictionary<string, Card> collection ) : base( "Index" )
		{
			this._collection = collection;
		}

		private UpdatableDictionary<string, Card> _collection;

        public IEnumerable<DeckSlot> Order
        {
            get
            {
                if (_orderArray == null)
                    _orderArray = Values.OrderBy((DeckSlot ds) => { return ds.Index; }).ToArray();
                return _orderArray;
            }
        }

        private DeckSlot[] _orderArray = null;

		protected override DeckSlot CreateItem( int key )
		{
			return new DeckSlot( _collection ) { Index = key };
		}

        /// <summary>
        /// Clearing the array before passing the notification on means listeners reading Order see
        /// the updated contents.
        /// </summary>
        protected override void OnNotifyChange(params string[] propertyNames)
        {
            _orderArray = null;
            base.OnNotifyChange(propertyNames);
        }
    }

	public class DeckSlot : DynamicObservableObject<DeckSlot>
	{
		private UpdatableDictionary<string, Card> _cardDict;
		private int _index;
		private string _cardId;
		private Card _card;

		public DeckSlot( UpdatableDictionary<string, Card> cardDict )
		{
			this._cardDict = cardDict;
		}

		[UpdateProperty]
		public int Index
		{
			get { return _index; }
			set
			{
				if ( _index != value )
				{
					_index = value;
					OnNotifyChange( "Index" );
				}
			}
		}

		[UpdateProperty]
		public string CardId
		{
			get { return _cardId; }
			set
			{
				if ( _cardId != value )
				{
					_cardId = value;
					OnNotifyChange( "CardId" );
				}
			}
		}

		public Card Card
		{
			get
			{
				String cardId = CardId;
				// An empty or null CardId always yields null and drops any cached card.
				if ( String.IsNullOrEmpty( cardId ) )
				{
					_card = null;
				}
				else
				{
					// The cached card is reused while its Id matches CardId. Otherwise it is
					// looked up again, and a null dictionary or a missing id leaves null.
					if ( _card == null || cardId != _card.Id )
					{
                        if (_cardDict == null || !_cardDict.TryGetValue(cardId, out _card))
                        {
                            _card = null;
                        }
					}
				}
				return _card;
			}
		}
        public override string ToString()
        {
            return string.Format("[DeckSlot: Index={0}, CardId={1}]", Index, CardId);
        }
	}

}
