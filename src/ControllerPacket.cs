/*
 * Holds one snapshot of gamepad input: stick axes, trigger values and button flags, each starting
 * at zero or released.
 */
using UnityEngine;

public class ControllerPacket
{
	public float leftStickX = 0f;
	public float leftStickY = 0f;
	public float rightStickX = 0f;
	public float rightStickY = 0f;
	
	public bool leftAsDown = false;
	public bool rightAsDown = false;
	
	public bool butX = false;
	public bool butY = false;
	public bool butA = false;
	public bool butB = false;
	
	public bool up = false;
	public bool down = false;
	public bool left = false;
	public bool right = false;
	
	public bool leftBumper = false;
	public float leftTrigger = 0f;
	public bool rightBumper = false;
	public float rightTrigger = 0f;
	public bool pause = false;
	public bool back = false;

	public bool NonZeroLeftStick = false;

	/// <summary>
	/// MemberwiseClone makes a shallow copy, and because every field is a float or bool, the copy
	/// shares no state with this packet.
	/// </summary>
	public ControllerPacket Copy(){
		return (ControllerPacket) this.MemberwiseClone();
	}	
}
