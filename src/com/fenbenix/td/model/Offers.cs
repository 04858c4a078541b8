/*
 * Observable store of offer progress. It holds the last login day, one OfferState per Cards key,
 * named trigger counters and the last context offer shown. Counters are found or created by a name
 * derived from a trigger. Callers increment them, reset single ones, or reset a filtered set.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.objectmodel;

namespace com.fenbenix.td.model
{
	public class Offers : DynamicObservableObject<Offers>
	{

		private long _lastLoginDay;
		/// <summary>
		/// Offer states are keyed by their "Key" property and trigger counters by "Name".
		/// </summary>
		private UpdatableDictionary<Cards, OfferState> _offerStates = new UpdatableDictionary<Cards, OfferState>( "Key" );
		private UpdatableDictionary<string, TriggerCounter> _triggerCounters = new UpdatableDictionary<string, TriggerCounter>( "Name" );
		private Cards _lastContextOffer = Cards.None;

        public Offers() { }

		[UpdateProperty]
		public long LastLoginDay
		{
			get { return _lastLoginDay; }
			set
			{
				if (_lastLoginDay != value) 
				{
					_lastLoginDay = value;
					OnNotifyChange( "LastLoginDay" );
				}
			}
		}

		[UpdateProperty]
		public UpdatableDictionary<Cards, OfferState> OfferStates
		{
			get { return _offerStates; }
			set
			{
				if (_offerStates != value) 
				{
					_offerStates = value;
					OnNotifyChange( "OfferStates" );
				}
			}
		}

		[UpdateProperty]
		public UpdatableDictionary<String, TriggerCounter> TriggerCounters
		{
			get { return _triggerCounters; }
			set
			{
				if (_triggerCounters != value) 
				{
					_triggerCounters = value;
					OnNotifyChange( "TriggerCounters" );
				}
			}
		}

		[UpdateProperty]
		public Cards LastContextOffer
		{
			get { return _lastContextOffer; }
			set
			{
				if (_lastContextOffer != value) 
				{
					_lastContextOffer = value;
					OnNotifyChange( "LastContextOffer" );
				}
			}
		}

		private TriggerCounter GetCounter( appstore.ContextOfferTrigger tr )
		{
			// The name joins the trigger type, count and start level index. For example, type X
			// with count 3 from level 5 becomes "X3from5", so triggers equal in all three share
			// one counter.
			String cntrName = tr.type.ToString() + tr.count + "from" + tr.StartLevelIndex;
			// A missing counter is added at 0. Reads, increments and resets therefore never hit a
			// missing key.
			if ( !TriggerCounters.ContainsKey( cntrName ) )
				TriggerCounters.Add( cntrName, new TriggerCounter() { Name = cntrName, Counter = 0 } );
			return TriggerCounters[cntrName];
		}

		public int IncTriggerCounter( appstore.ContextOfferTrigger tr )
		{
			TriggerCounter cnt = GetCounter( tr );
			// Pre-increment returns the new value, so the first call on a fresh counter returns 1.
			int res = ++cnt.Counter;
			return res;
		}

		public void ResetTriggerCounter( appstore.ContextOfferTrigger tr )
		{
			TriggerCounter cnt = GetCounter( tr );
			cnt.Counter = 0;
		}

		public void ResetTriggerCounters( Predicate<TriggerCounter> predicate )
		{
			// A null predicate leaves every counter untouched.
			if ( predicate != null )
			{
				var counters = TriggerCounters.Values;
				foreach ( var cnt in counters )
				{
					if ( predicate( cnt ) )
						cnt.Counter = 0;
				}
			}
		}
	}
}
