/*
 * Observable record of a purchasable buff: its name, the Cards it applies to, price and currency,
 * a progress range kept as strings, and an end time. Each setter calls OnNotifyChange with the
 * property name only when the value actually changes. EndTime is stored as a long in Unix
 * milliseconds. DtEndTime offers the same instant as a DateTime and caches the conversion.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.objectmodel;

namespace  com.fenbenix.td.model
{
	public class Buff : DynamicObservableObject<Buff>
	{
		private string _name = string.Empty;
		private Cards _cards = Cards.None;
		private long _endTime;
		private int _price;
		private Currency _currency;
		private string _minProgress = string.Empty;
		private string _maxProgress = string.Empty;

        public Buff() { }

		[UpdateProperty]
		public string Name
		{
			get { return _name; }
			set
			{
				if (_name != value) 
				{
					_name = value;
					OnNotifyChange( "Name" );
				}
			}
		}

		[UpdateProperty]
		public Cards  Cards
		{
			get { return _cards; }
			set
			{
				if (_cards != value) 
				{
					_cards = value;
					OnNotifyChange( "Cards" );
				}
			}
		}

		[UpdateProperty]
		public long EndTime
		{
			get { return _endTime; }
			set
			{
				if (_endTime != value) 
				{
					_endTime = value;
					// Drops the cached DateTime so the next DtEndTime read converts the new
					// millisecond value.
					_dtEndTime = null;
					OnNotifyChange( "EndTime" );
				}
			}
		}
		
		[UpdateProperty]
		public int Price
		{
			get { return _price; }
			set
			{
				if (_price != value) 
				{
					_price = value;
					OnNotifyChange( "Price" );
				}
			}
		}

		[UpdateProperty]
		public Currency Currency
		{
			get { return _currency; }
			set
			{
				if (_currency != value) 
				{
					_currency = value;
					OnNotifyChange( "Currency" );
				}
			}
		}

		[UpdateProperty]
		public string MinProgress
		{
			get { return _minProgress; }
			set
			{
				if (_minProgress != value) 
				{
					_minProgress = value;
					OnNotifyChange( "MinProgress" );
				}
			}
		}

		[UpdateProperty]
		public string MaxProgress
		{
			get { return _maxProgress; }
			set
			{
				if (_maxProgress != value) 
				{
					_maxProgress = value;
					OnNotifyChange( "MaxProgress" );
				}
			}
		}

        /// <summary>
        /// Lazily filled cache of EndTime as a DateTime; null means it must be recomputed.
        /// </summary>
        private DateTime? _dtEndTime;
        public DateTime DtEndTime
        {
            get
            {
                if (_dtEndTime == null)
                    _dtEndTime = _endTime.FromUnixTimeMiliseonds();
                // The cache is non-null after the conversion above, so the MinValue fallback only
                // guards the nullable read.
                return _dtEndTime ?? DateTime.MinValue;
            }
            set
            {
                // The setter stores the DateTime and then writes EndTime. When the millisecond
                // value differs, the EndTime setter clears the cache again. The next read
                // therefore converts back from EndTime rather than returning the assigned
                // DateTime.
                if (_dtEndTime != value)
                {
                    _dtEndTime = value;
                    EndTime = value.ToUnixTimeMiliseonds();
                }
            }
        }
	}

}
