/*
 * A camera behaviour whose only state is a private session flag that starts false.
 */
using UnityEngine;

using com.fenbenix.td.core;
using com.fenbenix.td.entities;
using com.fenbenix.td.ai;

using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils.render;

public class CameraMediator : MonoBehaviour 
{
	bool _isSession = false;

}; // class CameraMediator
