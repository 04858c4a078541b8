/*
 * Observable context offer tied to a Cards key and an expiry time in Unix milliseconds. Setting
 * Key also replaces Card with a new one built by ProfileHelper.CreateCard. The expiry helpers read
 * a cached DateTime conversion of ExpireTime and compare it with the current UTC time.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.objectmodel;
using com.fenbenix.td.logic;

namespace  com.fenbenix.td.model
{
	public class ContextOffer : DynamicObservableObject<ContextOffer>
	{
		private Cards m_key = Cards.None;
        private long m_expireTime;
        private Card m_card;

        [UpdateProperty]
		public Cards Key
		{
			get { return m_key; }
			set
			{
				if ( m_key != value )
				{
					m_key = value;
					OnNotifyChange("Key");
                    // Runs after the Key notification, so listeners on "Key" still see the
                    // previous Card. The Card property itself raises no notification.
                    Card = ProfileHelper.CreateCard( m_key );
				}
			}
		}

        [UpdateProperty]
        public long ExpireTime
        {
            get { return m_expireTime; }
            set
            {
                if ( m_expireTime != value )
                {
                    m_expireTime = value;
                    // Clears the cached DateTime so the expiry helpers use the new value.
                    m_dtExpireTime = null;
                    OnNotifyChange("ExpireTime");
                }
            }
        }

        public Card Card
        {
            get { return m_card; }
            set { m_card = value; }
        }

        private DateTime? m_dtExpireTime;
        public DateTime DtExpireTime
        {
            get
            {
                if (m_dtExpireTime == null)
                    m_dtExpireTime = m_expireTime.FromUnixTimeMiliseonds();
                return m_dtExpireTime ?? DateTime.MinValue;
            }
        }

        // Если время пока не задано
        public bool CanExpire()
        {
            return DtExpireTime != DateTime.MinValue;
        }

        public bool TimeExpired()
        {
            // Reports true once the expiry instant is now or past. For DateTime.MinValue it is
            // also true, so only CanExpire tells an unset time apart.
            return DtExpireTime.Subtract( DateTime.UtcNow ).TotalMinutes <= 0;
        }

        public TimeSpan TimeToExpire()
        {
            return DtExpireTime.Subtract( DateTime.UtcNow );
        }
    }
}
