/*
 * Bullet kinds; members have no explicit values, so they number from zero.
 */
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    public enum BulletTypes
    {
        stun_bullet,
        aoe_bullet,
        fire_bullet,
        aoe_poison,
        aoe_debuff
    }
}
