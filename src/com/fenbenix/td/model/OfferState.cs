/*
 * Observable per-offer state keyed by Cards: purchase count, an off flag and an age counter. Each
 * setter notifies only on real changes. OfferSL fetches the offer definition for Key from
 * ResourceManager on first read and keeps it.
 */
using com.fenbenix.td.core;
using com.fenbenix.objectmodel;
using com.fenbenix.td.resource;

namespace com.fenbenix.td.model
{
	public class OfferState : DynamicObservableObject<OfferState>
	{
		private Cards _key = Cards.None;
		private int _buyCount;
		private bool _off;
		private int _ageCounter;
		private appstore.OfferSL _offerSL;

        public OfferState() { }

		[UpdateProperty]
		public Cards Key
		{
			get { return _key; }
			set
			{
				if (_key != value) 
				{
					_key = value;
					OnNotifyChange( "Key" );
				}
			}
		}

		[UpdateProperty]
		public int BuyCount
		{
			get { return _buyCount; }
			set
			{
				if (_buyCount != value) 
				{
					_buyCount = value;
					OnNotifyChange( "BuyCount" );
				}
			}
		}

		[UpdateProperty]
		public bool Off
		{
			get { return _off; }
			set
			{
				if (_off != value) 
				{
					_off = value;
					OnNotifyChange( "Off" );
				}
			}
		}

		[UpdateProperty]
		public int AgeCounter
		{
			get { return _ageCounter; }
			set
			{
				if (_ageCounter != value) 
				{
					_ageCounter = value;
					OnNotifyChange( "AgeCounter" );
				}
			}
		}

		public appstore.OfferSL OfferSL
		{
			get
			{
				// The lookup runs once per instance. Changing Key afterwards keeps the previously
				// fetched OfferSL.
				if ( _offerSL == null )
					_offerSL = ResourceManager.Instance.ContextOffers.GetOfferByKey( Key );
				return _offerSL;
			}
		}
	}
}
