/*
 * Holds data and UI references for one encyclopedia entry. Check makes the tick of an unchecked
 * checkbox almost invisible, with alpha 0.01, instead of disabling it.
 */
using UnityEngine;
using com.fenbenix.td.resource;
using com.fenbenix.td.core;

public class ItemEncyclopediaData: MonoBehaviour
{

    public GameEntitySL gameEntitySL;
    public CardResource cardResource;
    public Hero hero;
    public ComicsData comData;
	
	public UICheckbox check;
	public UIButtonMessage bm;
	public UISprite iconCharacter;
	public UISprite iconLock;
	
	private void Check()
	{
		if(check != null && check.checkSprite != null && !check.isChecked)
		{
			check.checkSprite.alpha = 0.01f;
		}
	}
}
