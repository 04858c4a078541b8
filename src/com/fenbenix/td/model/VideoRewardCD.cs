/*
 * Stores a card key and a numeric cooldown as observable properties, and raises a change
 * notification only when an assigned value differs from the stored one.
 */
using System.Runtime;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;




using com.fenbenix.objectmodel;
using System.Diagnostics.CodeAnalysis;
using com.fenbenix.td.core;
using com.fenbenix.td.model;
using System.CodeDom.Compiler;


namespace com.fenbenix.td.model
{
    public class VideoRewardCD: DynamicObservableObject<VideoRewardCD>
    {

        long       m_cooldown;
        /// <summary>
        /// Key starts as Cards.None and Cooldown starts at zero until they are assigned.
        /// </summary>
        Cards                   m_key                         = Cards.None;

        public VideoRewardCD()
        {
        }

        [UpdateProperty]
        public Cards Key
        {
            get { return m_key; }
            set
            {
                // Assigning the current value again, such as setting Key to Cards.None on a new
                // instance, raises no notification.
                if ( m_key != value )
                {
                    m_key = value;                     OnNotifyChange( "Key" );
                }
            }
        }

        [UpdateProperty]
        public long Cooldown
        {
            get { return m_cooldown; }
            set
            {
                if ( m_cooldown != value )
                {
                    // The notification name is a literal string, so renaming this property also
                    // requires changing the string.
                    m_cooldown = value;                     OnNotifyChange( "Cooldown" );
                }
            }
        }
    }
}
