using UnityEngine;

/// <summary>
/// Simple script that switches the panel manager to the specified panel when clicked.
/// </summary>

[AddComponentMenu("NGUI/Interaction/Button Change Panel")]
public class UIButtonChangePanel : MonoBehaviour
{
	public UIPanelManager	panelManager;
	public string				panelName, backName;
	
	protected virtual void OnClick()
	{
		if (enabled && panelManager != null && !string.IsNullOrEmpty(panelName))
		{
			panelManager.StartSetCurrentPanel(panelName, backName, null);
		}
	}
}
