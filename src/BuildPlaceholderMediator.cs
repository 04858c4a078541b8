/*
 * Drives the build-placement marker on its own entity. Two child grid objects show whether a spot
 * is buildable. An optional range area, spawned from the FX library and parented here, can be
 * scaled, shown or tinted. Awake must run before Enable, isEnabled or SetMagicOnPauseMode, because
 * those read the grid children it looks up.
 */
using UnityEngine;

using com.fenbenix.td.map;
using com.fenbenix.td.core;
using com.fenbenix.td.ai;
using com.fenbenix.td.entities;

public class BuildPlaceholderMediator:Mediator
{
	private GameEntity _area;
	private Transform _enabledPrefab;
	private Transform _disabledPrefab;
	
	public GameEntity Area
	{
		get { return _area; }
	}
	
	override public void Awake()
	{
		base.Awake();

		_enabledPrefab = SearchForGameObject( info.transform, "grid_enabled");
		_disabledPrefab= SearchForGameObject( info.transform, "grid_disabled");
	}
	
	/// <summary>
	/// Whatever the current state, the enabled grid ends up active exactly when enable is true and
	/// the disabled grid exactly when it is false, so one of the two is always showing.
	/// </summary>
	public void Enable(bool enable)
	{
		if (enable && !_enabledPrefab.gameObject.activeSelf)
			_enabledPrefab.gameObject.SetActive(enable);
		else
			_enabledPrefab.gameObject.SetActive(enable);
		
		if (!enable && _disabledPrefab.gameObject.activeSelf)
			_disabledPrefab.gameObject.SetActive(!enable);
		else
			_disabledPrefab.gameObject.SetActive(!enable);
	}
	
	public bool isEnabled
	{
		get { return _enabledPrefab.gameObject.activeSelf; }
	}
	
	public void Show( bool enable)
	{
	    HideAll(enable);
		ShowArea(enable);
	}

	public void CreateArea()
	{
		// The area must exist before ScaleArea, ShowArea or the pause tint have any effect, since
		// each of those does nothing while it is null.
		_area = ((GameObject)GameObject.Instantiate(Library.Instance.GetFXByName("placeholder_fx"), Vector3.zero, Quaternion.identity)).GetComponent< GameEntity >();
		if (null != _area)
        {
            _area.info.transform.parent = info.transform; //make it child of this placeholder
            _area.info.transform.localPosition = Vector3.zero;
        }
	}
	
	public void ScaleArea(float scale)
	{
		// Only X and Z take the scale, so the area widens on the ground while its height stays 1;
		// for example, scale 3 gives (3, 1, 3).
		if (null != _area)
			_area.info.transform.localScale = new Vector3(scale, 1f, scale);
	}
	
	public void ShowArea(bool enable)
	{
		if (null != _area)
			_area.info.renderer.enabled = enable;
	}
	
	
	public void SetMagicOnPauseMode()
	{
		if (null != _area)
			_area.transform.GetComponent<Renderer>().material.SetColor("_TintColor", new Color(0 , 1f, 0, 0.75f));
		
		// Both grid markers are hidden in pause mode, leaving only the green-tinted area visible.
		_enabledPrefab.gameObject.SetActive(false);
		_disabledPrefab.gameObject.SetActive(false);
	}
}
