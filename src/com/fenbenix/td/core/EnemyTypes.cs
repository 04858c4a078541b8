/*
 * Enemy kinds whose XML names equal their member names, numbered from 0 in declaration order
 * rather than grouped by base and mod. MAX comes last, so its value is the count of real kinds,
 * 26.
 */
using System;
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    [Serializable]
	public enum EnemyTypes
	{
        /// <summary>
        /// Values follow declaration order, so n_fly_creep is 3 here but 1009 in Cards, and
        /// inserting a member shifts every later value; the d_ kinds have no member of the same
        /// name in Cards.
        /// </summary>
        [XmlEnum("d_base_creep")]            d_base_creep,         
        [XmlEnum("d_base2_creep")]           d_base2_creep,        
        [XmlEnum("d_fast_creep")]            d_fast_creep,         
        [XmlEnum("n_fly_creep")]             n_fly_creep,          
        [XmlEnum("d_boss_creep")]            d_boss_creep,         
        [XmlEnum("n_small_creep")]           n_small_creep,        
        [XmlEnum("n_carrier_creep")]         n_carrier_creep,      
        [XmlEnum("n_small2_creep")]          n_small2_creep,       
        [XmlEnum("n_small_creep_mod1")]      n_small_creep_mod1,   
        [XmlEnum("n_base_creep")]            n_base_creep,         
        [XmlEnum("n_base_creep_mod1")]       n_base_creep_mod1,    
        [XmlEnum("n_fly_creep_mod1")]        n_fly_creep_mod1,     
        [XmlEnum("n_large_creep")]           n_large_creep,        
        [XmlEnum("n_large_creep_mod1")]      n_large_creep_mod1,   
        [XmlEnum("n_small2_creep_mod1")]     n_small2_creep_mod1,  
        [XmlEnum("n_carrier_creep_mod1")]    n_carrier_creep_mod1, 
        [XmlEnum("n_swarm_fly_creep")]       n_swarm_fly_creep,    
        [XmlEnum("n_swarm_fly_creep_mod1")]  n_swarm_fly_creep_mod1,
        [XmlEnum("n_boss_creep")]            n_boss_creep,
        [XmlEnum("n_mage_creep")]            n_mage_creep,
        [XmlEnum("n_totem")]                 n_totem,
        [XmlEnum("n_boss2_creep")]           n_boss2_creep,
        [XmlEnum("n_boss3_creep")]           n_boss3_creep,
        [XmlEnum("n_heal_totem")]            n_heal_totem,
        [XmlEnum("n_accelerate_totem")]      n_accelerate_totem,
        /// <summary>
        /// New kinds belong after n_buff_totem and before MAX, so that MAX keeps equalling the
        /// number of kinds.
        /// </summary>
        [XmlEnum("n_buff_totem")]            n_buff_totem,

        // Keep me here
        MAX
	}
}
