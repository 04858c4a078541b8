/*
 * Keeps the object facing the GUI camera and pinned over its parent as the main camera sees it,
 * shifted offsetX along the parent's right and offsetY in GUI space.
 */
using UnityEngine;

public class SmartBillboardObject : Mediator
{
	public float offsetY;
	
	public float offsetX;
	
	public Camera _camera;
	
    public SmartBillboardObject ()
	{
	}
	

	public override void Awake()
	{
		base.Awake();
		_camera = GameObject.Find ("GUICamera").GetComponent<Camera>();
	}
	
	public override void Update()
	{
		base.Update();
		if (null != _camera)
		{
			info.transform.rotation = _camera.transform.rotation;
		}
			
	
		Vector3 screenposition =  Vector3.MoveTowards(info.transform.parent.position, 
			info.transform.parent.position + info.transform.parent.right*offsetX, offsetX);
	
			Vector3 curWinPos = Camera.main.WorldToScreenPoint(screenposition);
 
			// The main camera's screen point becomes a GUI-camera world point; z is then fixed at
			// 2000.
			curWinPos = _camera.ScreenToWorldPoint(curWinPos);
				curWinPos.y += offsetY;
			info.transform.position = new Vector3 (curWinPos.x, curWinPos.y, 2000f);

	}
}
