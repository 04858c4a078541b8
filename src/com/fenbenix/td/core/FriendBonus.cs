/*
 * Plain integer bonuses to health, speed and range, each zero by default.
 */
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    public struct FriendBonus
    {
        public int health;
        public int speed;
        public int range;
    }
}
