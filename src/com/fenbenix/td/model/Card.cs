/*
 * Observable model of a single owned card: identity, Cards key, evolution level, fuse level,
 * bonus, date, status and source. Derived CardParams are built lazily from the card and cached.
 * The cache is dropped when EvolLevel or Power changes, or when the static ParamsVersion moves.
 * EffectiveCoef combines those params into one multiplier, and CompareTo orders cards by that
 * multiplier.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.objectmodel;
using com.fenbenix.td.resource;

namespace com.fenbenix.td.model
{
    public class Card : DynamicObservableObject<Card>, ICloneable, IComparable<Card>
    {
        /// <summary>
        /// Global params generation; bumping it forces every card to rebuild Params on its next
        /// access.
        /// </summary>
        public static int ParamsVersion = 0;
        private int _currentParamsVersion = 0;

        private String _id;
        private Cards _key;
        private SecureInt32 _evolLevel;
        private SecureFloat _fuseLevel;
        private float _evolBonus;
        private long _date;
        private int _status;
        private String _source;
        private CardParams _params;

        static Card()
        {
        }

        public Card()
        {
            _id       = String.Empty;
            _key      = Cards.None;
            _evolLevel= SecureInt32.Zero;
            _fuseLevel= SecureFloat.One;
            _source   = String.Empty;
            FuseLevel = 1.0f;
            // The static handler receives each property-change event and clears the cached params
            // for the relevant names.
            PropertiesChanged += Card_PropertiesChanged;
        }

        private static void Card_PropertiesChanged(object sender, com.fenbenix.objectmodel.PropertiesChangedEventArgs e)
        {
            // FuseLevel notifies under "Power", so fuse changes also invalidate the params here.
            if (e.ContainsAny(new string[] { "EvolLevel", "Power" }))
                (sender as Card)._params = null;
        }

        [UpdateProperty]
        public String Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnNotifyChange( "Id" );
                }
            }
        }

        [UpdateProperty]
        public Cards Key
        {
            get { return _key; }
            set
            {
                if (_key != value)
                {
                    _key = value;
                    OnNotifyChange("Key");
                }
            }
        }

        [UpdateProperty]
        public int EvolLevel
        {
            get { return _evolLevel.Value; }
            set
            {
                if (_evolLevel.Value != value)
                {
                    _evolLevel = new SecureInt32( value );
                    OnNotifyChange("EvolLevel");
                }
            }
        }

        /// <summary>
        /// The getter and setter both clamp to a minimum of 1, e.g. setting 0.5 stores and returns
        /// 1. Changes are announced as "Power", not "FuseLevel".
        /// </summary>
        [UpdateProperty("Power")]
        public float FuseLevel
        {
            get 
            {
                float level = _fuseLevel.Value;
                if (level < 1)
                    level = 1;
                return level;
            }
            set
            {
                if (_fuseLevel.Value != value)
                {
                    if (value < 1) 
                        value = 1;
                    _fuseLevel = new SecureFloat( value );
                    OnNotifyChange("Power");
                }
            }
        }

        [UpdateProperty]
        public float EvolBonus
        {
            get { return _evolBonus; }
            set
            {
                if (_evolBonus != value)
                {
                    _evolBonus = value;
                    OnNotifyChange("EvolBonus");
                }
            }
        }

        [UpdateProperty]
        public long Date
        {
            get { return _date; }
            set
            {
                if (_date != value)
                {
                    _date = value;
                    OnNotifyChange("Date");
                }
            }
        }

        [UpdateProperty]
        public int Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnNotifyChange("Status");
                }
            }
        }

        [UpdateProperty]
        public String Source
        {
            get { return _source; }
            set
            {
                if (_source != value)
                {
                    _source = value;
                    OnNotifyChange("Source");
                }
            }
        }

        public CardParams Params
        {
            // Rebuilds when no params are cached or when this card's recorded version differs from
            // ParamsVersion, then records the current version.
            get { if (_params == null || _currentParamsVersion != ParamsVersion) { _params = new CardParams(this); _currentParamsVersion = ParamsVersion; } return _params; }
        }

        public float EffectiveCoef
        {
            get
            {
                // Product of three percentage multipliers: evolution increase, fuse increase per
                // fuse level above 1, and EvolBonus. Example: increasePercent 10, FuseLevelInt 3,
                // fuseIncreasePercent 5 and EvolBonus 20 give 1.1 × 1.1 × 1.2 = 1.452.
                return (1.0f + Params.EvolutionSetting.increasePercent * 0.01f) * (1.0f + Math.Max(Params.FuseLevelInt - 1, 0) * (Params.ForgeParams.fuseIncreasePercent * 0.01f)) * (1.0f + EvolBonus * 0.01f);
            }
        }

        public static Card Create(Cards key)
        {
            CardResource resource = ResourceManager.Instance.CardResources[key];
            // Tower cards with a rarity start at evolution level 1. Every other card keeps the
            // default level 0.
            if (resource.CardSL.category == CardCategories.Tower && resource.CardSL.rarity != CardRarity.None)
                return new Card() { Key = key, EvolLevel = 1 };

            return new Card() { Key = key };
        }

        public object Clone()
        {
            // The clone gets a fresh empty Id. Its Params are rebuilt lazily rather than copied.
            Card newCard = new Card();

            newCard.Key = Key;
            newCard.EvolLevel = EvolLevel;
            newCard.EvolBonus = EvolBonus;
            newCard.FuseLevel = FuseLevel;
            newCard.Status = Status;
            newCard.Source = Source;
            newCard.Date = Date;

            return newCard;
        }

        public override string ToString()
        {
            return string.Format("[Card: Id={0}, Key={1}, EvolLevel={2}, FuseLevel={3}, EvolBonus={4}, Status={5}]", Id, Key, EvolLevel, FuseLevel, EvolBonus, Status);
        }


        public int CompareTo(Card other)
        {
            // The difference is scaled by 100 and truncated to int. Coefficients 1.452 and 1.21
            // compare as 24, while differences under 0.01 compare as 0.
            return (int) ( ( EffectiveCoef - other.EffectiveCoef ) * 100.0f  );
        }
    }
}
