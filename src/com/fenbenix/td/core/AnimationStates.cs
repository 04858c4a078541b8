/*
 * Animation states a unit can be in; MAX sits after every real state.
 */
using System.Xml.Serialization;

namespace com.fenbenix.td.core
{
    public enum AnimationStates
    {
        None,
        Run,
        Walk,
        Stun,
        Fall,
        Attack,
        Death,
        Idle,
        MAX
    }
}
