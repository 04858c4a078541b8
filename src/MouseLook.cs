/*
 * Free-fly camera: the mouse turns the transform, WASD moves it on its local horizontal plane at
 * speed units per second, Q and E raise or lower it along world up, and the scroll wheel changes
 * speed.
 */
using UnityEngine;

[AddComponentMenu("Camera-Control/Mouse Look")]
public class MouseLook : MonoBehaviour {
	
	public enum RotationAxes { MouseXAndY = 0, MouseX = 1, MouseY = 2 }
	public RotationAxes axes = RotationAxes.MouseXAndY;
	public float sensitivityX = 1.0f;
	public float sensitivityY = 1.0f;
	
	public float minimumX = -360f;
	public float maximumX = 360f;
	
	public float minimumY = -360f;
	public float maximumY = 360f;
	
	public float speed = 400.0f;
	public float wheelFactor = 40;
	
	float rotationY = 0f;
	
	void Update ()
	{
		if (axes == RotationAxes.MouseXAndY)
		{
			float rotationX = transform.localEulerAngles.y + Input.GetAxis("Mouse X") * sensitivityX;
			
			// Pitch is kept in its own field because localEulerAngles.x comes back wrapped to
			// 0..360, which would defeat the clamp.
			rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
			rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
			
			// Negated so that moving the mouse up tilts the view up.
			transform.localEulerAngles = new Vector3(-rotationY, rotationX, 0);
		}
		else if (axes == RotationAxes.MouseX)
		{
			transform.Rotate(0, Input.GetAxis("Mouse X") * sensitivityX, 0);
		}
		else
		{
			rotationY += Input.GetAxis("Mouse Y") * sensitivityY;
			rotationY = Mathf.Clamp (rotationY, minimumY, maximumY);
			
			transform.localEulerAngles = new Vector3(-rotationY, transform.localEulerAngles.y, 0);
		}
		
		
		if (Input.GetAxis("Mouse ScrollWheel") != 0) {
			speed += Input.GetAxis("Mouse ScrollWheel") * wheelFactor;
		}
			
		Vector3 dir = Vector3.zero;
		
		// Later checks win when opposite keys are held: W and S together give z = -1, and A and D
		// together give x = 1.
		if (Input.GetKey(KeyCode.W)) {
			dir.z = 1;
		}             
		if (Input.GetKey(KeyCode.S)) {
			dir.z = -1;
		}
		if (Input.GetKey(KeyCode.A)) {
			dir.x = -1;
		}
		if (Input.GetKey(KeyCode.D)) {
			dir.x = 1;
		}
		float moveY = 0f;          
		if (Input.GetKey(KeyCode.Q)) {
			moveY = 1;
		}
		if (Input.GetKey(KeyCode.E)) {
			moveY = -1;
		}
		
		// The height is restored after the local WASD move, so pitch does not lift or sink the
		// camera. Q and E then move along world up.
		float y = transform.position.y;
		
		// The move scales with frame time: at the default speed of 400 and 60 fps one frame covers
		// about 6.7 units, and diagonals are not normalised.
		transform.Translate(dir * speed * Time.deltaTime, Space.Self);
		transform.position = new Vector3 (transform.position.x, y, transform.position.z);
		
		transform.Translate (Vector3.up * moveY * speed * Time.deltaTime, Space.World);
	}
	
	void Start ()
	{
		// Make the rigid body not change rotation
		if (GetComponent<Rigidbody>())
			GetComponent<Rigidbody>().freezeRotation = true;
	}
}
