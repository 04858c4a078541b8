/*
 * AchieveSL subclass whose constructor only calls the base constructor and whose Start and Update
 * methods are empty.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;

namespace com.fenbenix.td.achieve {
    public class BaseAchieveEntity : AchieveSL {

        public BaseAchieveEntity() : base() {
        
        }

        void Start () {
    	
    	}
    	
    	void Update () {
    	
    	}
    }
}
