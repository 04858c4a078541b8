/*
 * Shows or hides a page-indicator circle's active sprite to mark the current page.
 */
using UnityEngine;

public class AchieveCirclePageController : MonoBehaviour
{
	public UISprite circle;
	public UISprite actived;
	
	void Awake()
	{
	}
	
	public void Activate()
	{
		actived.enabled = true;
	}
	
	public void Deactivate()
	{
		actived.enabled = false;
	}
}
