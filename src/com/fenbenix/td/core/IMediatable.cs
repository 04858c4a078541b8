/*
 * Contract for objects that can be activated and deactivated, report whether they are active, and
 * expose their GameObjectInfo and particle controller.
 */
using UnityEngine;

using com.fenbenix.td.utils;
using com.fenbenix.td.affecting;
using com.fenbenix.td.utils.render;
using com.fenbenix.td.affecting.abilities;
using com.fenbenix.td.affecting.modifiers;


namespace com.fenbenix.td.core
{
    public interface IMediatable
    {
        void Activate();
        void Deactivate();

        GameObjectInfo info { get; set; }

        ParticlesController particlesController { get; }
        
        bool isActive { get; }
    }
}
