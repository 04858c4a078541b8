/*
 * Observable loot entry that pairs descriptive state (kind, type, state, description) with a
 * dictionary of the cards it holds. Kind, Type, State, Description and Cards call OnNotifyChange
 * when set to a different value. Sequence and LastBoster are plain auto-properties that raise no
 * notification.
 */
using System;
using com.fenbenix.objectmodel;
using com.fenbenix.td.core;

namespace com.fenbenix.td.model
{
    public class Loot : DynamicObservableObject<Loot>
    {
        private LootKinds _kind;
        private LootStates _state;
        private string _description = string.Empty;
        /// <summary>
        /// Type starts as Booster. Kind and State start at their enum defaults.
        /// </summary>
        private LootTypes _type = LootTypes.Booster;
        /// <summary>
        /// Cards are keyed by their "Id" property. A fresh Loot starts with an empty dictionary
        /// rather than null.
        /// </summary>
        private UpdatableDictionary<string, Card> _cards = new UpdatableDictionary<string, Card>( "Id" );


        public Loot() { }

        /// <summary>
        /// Holds an ordered list of strings with no change notification; it is null until assigned.
        /// </summary>
        public String[] Sequence { get; set; }

        /// <summary>
        /// Holds a card reference that is null until assigned and raises no notification when it
        /// changes.
        /// </summary>
        public Card LastBoster { get; set; }

        [UpdateProperty]
        public string Description
        {
            get { return _description; }
            set
            {
                if (_description != value) 
                {
                    _description = value;
                    OnNotifyChange( "Description" );
                }
            }
        }

        [UpdateProperty]
        public LootKinds Kind
        {
            get { return _kind; }
            set
            {
                if (_kind != value) 
                {
                    _kind = value;
                    OnNotifyChange( "Kind" );
                }
            }
        }

        [UpdateProperty]
        public LootTypes Type
        {
            get { return _type; }
            set
            {
                if (_type != value) 
                {
                    _type = value;
                    OnNotifyChange( "Type" );
                }
            }
        }

        [UpdateProperty]
        public LootStates State
        {
            get { return _state; }
            set
            {
                if (_state != value) 
                {
                    _state = value;
                    OnNotifyChange( "State" );
                }
            }
        }

        [UpdateProperty]
        public UpdatableDictionary<string, Card> Cards
        {
            get { return _cards; }
            set
            {
                // Compared by reference, so replacing the dictionary with one holding equal
                // contents still notifies. Edits made inside the existing dictionary do not pass
                // through this setter.
                if (_cards != value) 
                {
                    _cards = value;
                    OnNotifyChange( "Cards" );
                }
            }
        }

        public override string ToString()
        {
            // The Cards value is formatted through the dictionary's own ToString.
            return string.Format("[Loot: Description={0}, Kind={1}, Type={2}, State={3}, Cards={4}]", Description, Kind, Type, State, Cards);
        }
    }
}
