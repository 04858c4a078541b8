/*
 * Sets UIRoot heights on Awake. On the LoadScreen layer it sets minimumHeight to 640 or 768. On
 * Retina it pins the manual and maximum heights to the screen height, halved unless
 * screenRelative, and no lower than minimumHeight.
 */
using UnityEngine;

public class UIRootAdapter : MonoBehaviour
{
	public UIRoot uiRoot;
	public bool screenRelative = false;

	/// <summary>
	/// UI root needs to be awoken before all panels.
	/// </summary>
	void Awake ()
	{
		if (null == uiRoot) {
			uiRoot = GetComponent<UIRoot>();
		}
		if( null != uiRoot && gameObject.layer == LayerMask.NameToLayer("LoadScreen") ) {
			if( Platforms.LessThen768 ) {
				uiRoot.minimumHeight = 640;
			} else {
				uiRoot.minimumHeight = 768;
			}
		}
		if (null == uiRoot) {
			return;
		}
		int containerHeight = Screen.height;
		if (Platforms.IsRetina) {
			uiRoot.scalingStyle = UIRoot.Scaling.FixedSizeOnMobiles;
			if( !screenRelative ) {
				containerHeight /= 2;
			}
			// For example, a height of 1136 halves to 568, which is below a 640 minimum, so 640 is
			// used.
			if( containerHeight < uiRoot.minimumHeight ) {
				uiRoot.manualHeight = uiRoot.minimumHeight;
			} else {
				uiRoot.manualHeight = containerHeight;
			}
			if( uiRoot.maximumHeight != uiRoot.manualHeight ) {
				uiRoot.maximumHeight = uiRoot.manualHeight;
			}
		}
	}
}
