/*
 * Lets a keyboard key trigger a UI button. In one mode the key sends the UIButtonMessage function
 * to its target. In the other it raycasts from the collider's screen point and sends OnClick only
 * when this object's own collider is the one hit.
 */
using UnityEngine;

public class InputController : MonoBehaviour {

    public KeyCode key;      // key pressed
    private BoxCollider _collider;
	private UIButtonMessage _buttonMessage;
    public bool buttonMessageCalling = false;

    // Use this for initialization
    void Start () {
		if (buttonMessageCalling)
		{
			_buttonMessage = GetComponent<UIButtonMessage>();
		}
		else
		{
			_collider = GetComponent<BoxCollider>();
		}


    }

    void Update () {

		if (buttonMessageCalling)
		{
			if (Input.GetKeyDown(key))
			{
				_buttonMessage.target.SendMessage(_buttonMessage.functionName, this.gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}
		else
		{
	        // Retries the lookup each frame until a collider exists, skipping input for that
	        // frame.
	        if (null == _collider)
	        {
	            _collider = GetComponent<BoxCollider>();
	            return;
	        }

	        if( Input.GetKeyDown( key ))
	        {
	            // Key presses are ignored while the left mouse button is held, for Escape while
	            // GUIUtils reports a lock, and while the console or the free camera is active.
	            var mb = Input.GetMouseButton(0) || (GUIUtils.IsLocked && key == KeyCode.Escape);    // somebody is pressed any mouse button now
	            if (mb) {
	                return;
	            }
	            if (null != ConsoleManager.Instance && ConsoleManager.Instance.isActive) {    // console opened
	                return;
	            }
	            if (null != ConsoleManager.Instance && ConsoleManager.Instance.freecamera) {    // freecamera
	                return;
	            }
	            // Viewport coordinates (0 to 1) are scaled to pixels, e.g. a button centred on a
	            // 1024×768 screen gives (512, 384). The hit must carry this object's name, so a
	            // widget covering the button blocks the key.
	            Vector3 dep = UICamera.currentCamera.WorldToViewportPoint(_collider.transform.position);

	            dep.x = dep.x * Screen.width;
	            dep.y = dep.y * Screen.height;

	            if (UICamera.Raycast(dep, out UICamera.lastHit) &&
	                UICamera.lastHit.collider.name == gameObject.name)
	            {
	                if (Input.GetKeyDown(key))
	                {
                        gameObject.SendMessage("OnClick");
	                }            
	            }
	        }
	    }
	}
}
