/*
 * Lets gamepad buttons, analog axes or a keyboard key click an NGUI widget. In LateUpdate, when a
 * configured input fires, CalculateOffset turns the collider's position into screen pixels in pos,
 * and a raycast at that point checks whether this object is hit. A hit raises OnClickHandler or,
 * with no subscribers, sends "OnClick". Three input sources are checked in order, and the first
 * hit returns. isActive runs the same hit test with no input.
 */
using System;
using UnityEngine;

public class PadControllerClick : MonoBehaviour
{
	public event EventHandler OnClickHandler;

	public PadControllerClick left;

	public PadControllerClick right;

	public PadControllerClick top;

	public PadControllerClick down;

	public ControllerButtons Key = ControllerButtons.NONE;

	public ControllerAnalogClick AxisToClick = ControllerAnalogClick.NONE;

	public KeyCode keyToInput;

	public ControllerAnalogClick[] AxisesToClick;

	public ControllerButtons[] KeysForClick;

	public int CurrentSelectedIndex;

	public UIButtonMessage _buttonMessage;

	private BoxCollider _collider;

	public Camera _guiCamera;

	public string _cameraObjName;

	[SerializeField]
	private Vector3 pos;

	public PadPanelController PanelController;

	public bool ForceCheck;

	/// <summary>
	/// Without a PadControllerManager the component removes itself, since LateUpdate reads
	/// PadControllerManager.Instance every frame.
	/// </summary>
	private void Awake()
	{
		if (!PadControllerManager.Exists)
		{
			UnityEngine.Object.Destroy(this);
			return;
		}
		this._buttonMessage = base.GetComponent<UIButtonMessage>();
		this._collider = base.GetComponent<BoxCollider>();
		this._guiCamera = NGUITools.FindCameraForLayer(base.gameObject.layer);
	}

	private void Start()
	{
		this._buttonMessage = base.GetComponent<UIButtonMessage>();
		this._collider = base.GetComponent<BoxCollider>();
	}

	/// <summary>
	/// Writes the collider's screen-pixel position into pos. Example: viewport x 0.5 on a 1920-wide
	/// screen gives 960, and adding center.x 10 times rect width 1 gives 970. On TV platforms the
	/// point is first mapped into the camera's sub-rectangle.
	/// </summary>
	private void CalculateOffset(Camera cam, Collider coll)
	{
		this.pos = cam.WorldToViewportPoint(coll.transform.position);
		if (Platforms.IsTv())
		{
			this.pos.x = cam.rect.x + cam.rect.width * this.pos.x;
			this.pos.y = cam.rect.y + cam.rect.height * this.pos.y;
		}
		this.pos.x = this.pos.x * (float)Screen.width + this._collider.center.x * cam.rect.width;
		this.pos.y = this.pos.y * (float)Screen.height + this._collider.center.y * cam.rect.height;
	}

	private void LateUpdate()
	{
		if (this._guiCamera == null)
		{
			Debug.LogWarning("Gui Camera = null");
		}
		// The first source is the single Key, AxisToClick or keyToInput. A successful hit returns,
		// so the later sources are skipped that frame.
		if (PadControllerManager.Instance.isPressed(this.Key) || PadControllerManager.Instance.AxisPressed(this.AxisToClick) || (Input.GetKeyDown(this.keyToInput) && this._guiCamera != null))
		{
			this.CalculateOffset(this._guiCamera, this._collider);
			if (this.ForceCheck)
			{
				// ForceCheck tests every collider along the ray, not only the front one. A match
				// is by GameObject name, so any collider with that name counts.
				foreach (RaycastHit hit in Physics.RaycastAll(this._guiCamera.ScreenPointToRay(this.pos)))
				{
					if (hit.collider.name == base.gameObject.name)
					{
						if (this.OnClickHandler != null)
						{
							this.OnClickHandler(this, new EventArgs());
						}
						else
						{
							// With no subscribers, the click goes out as an OnClick message to
							// this GameObject's components.
							base.gameObject.SendMessage("OnClick");
						}
						return;
					}
				}
			}
			// UICamera.Raycast also overwrites the shared static UICamera.lastHit.
			if (UICamera.Raycast(this.pos, out UICamera.lastHit) && UICamera.lastHit.collider.name == base.gameObject.name)
			{
				if (this.OnClickHandler != null)
				{
					this.OnClickHandler(this, new EventArgs());
				}
				else
				{
					base.gameObject.SendMessage("OnClick");
				}
				return;
			}
		}
		// The second and third sources repeat the same hit test for each extra button, then each
		// extra axis. They require a GUI camera.
		if (this.KeysForClick != null)
		{
			foreach (ControllerButtons key in this.KeysForClick)
			{
				if (PadControllerManager.Instance.isPressed(key) && this._guiCamera != null)
				{
					this.CalculateOffset(this._guiCamera, this._collider);
					if (this.ForceCheck)
					{
						foreach (RaycastHit hit in Physics.RaycastAll(this._guiCamera.ScreenPointToRay(this.pos)))
						{
							if (hit.collider.name == base.gameObject.name)
							{
								if (this.OnClickHandler != null)
								{
									this.OnClickHandler(this, new EventArgs());
								}
								else
								{
									base.gameObject.SendMessage("OnClick");
								}
								return;
							}
						}
					}
					if (UICamera.Raycast(this.pos, out UICamera.lastHit) && UICamera.lastHit.collider.name == base.gameObject.name)
					{
						if (this.OnClickHandler != null)
						{
							this.OnClickHandler(this, new EventArgs());
						}
						else
						{
							base.gameObject.SendMessage("OnClick");
						}
						return;
					}
				}
			}
		}
		if (this.AxisesToClick != null)
		{
			foreach (ControllerAnalogClick axisToClick in this.AxisesToClick)
			{
				if (PadControllerManager.Instance.AxisPressed(axisToClick) && this._guiCamera != null)
				{
					this.CalculateOffset(this._guiCamera, this._collider);
					if (this.ForceCheck)
					{
						foreach (RaycastHit hit in Physics.RaycastAll(this._guiCamera.ScreenPointToRay(this.pos)))
						{
							if (hit.collider.name == base.gameObject.name)
							{
								if (this.OnClickHandler != null)
								{
									this.OnClickHandler(this, new EventArgs());
								}
								else
								{
									base.gameObject.SendMessage("OnClick");
								}
								return;
							}
						}
					}
					if (UICamera.Raycast(this.pos, out UICamera.lastHit) && UICamera.lastHit.collider.name == base.gameObject.name)
					{
						if (this.OnClickHandler != null)
						{
							this.OnClickHandler(this, new EventArgs());
						}
						else
						{
							base.gameObject.SendMessage("OnClick");
						}
						return;
					}
				}
			}
		}
	}

	/// <summary>
	/// Reports whether this widget is what lies under its own screen position. Returns false when
	/// the camera or collider is missing.
	/// </summary>
	public bool isActive()
	{
		if (this._guiCamera != null && this._collider != null)
		{
			this.CalculateOffset(this._guiCamera, this._collider);
			if (this.ForceCheck)
			{
				foreach (RaycastHit hit in Physics.RaycastAll(this._guiCamera.ScreenPointToRay(this.pos)))
				{
					if (hit.collider.name == base.gameObject.name)
					{
						return true;
					}
				}
			}
			if (UICamera.Raycast(this.pos, out UICamera.lastHit) && UICamera.lastHit.collider.name == base.gameObject.name)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Red marks the object's position, and yellow marks the last value CalculateOffset stored in
	/// pos.
	/// </summary>
	public void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawSphere(base.transform.position, 0.03f);
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(this.pos, 0.03f);
	}

	/// <summary>
	/// Reuses an existing component, so repeated calls never add a second one.
	/// </summary>
	public static PadControllerClick CreateGamePadControllerClick(Transform t)
	{
		PadControllerClick padControllerClick = t.GetComponent<PadControllerClick>();
		if (padControllerClick == null)
		{
			padControllerClick = t.gameObject.AddComponent<PadControllerClick>();
		}
		return padControllerClick;
	}
}
