/*
 * On Awake, destroys every object tagged EditorOnly. ArrangeGUI adds up the PanelWidth of every
 * CardPanelController plus 2 for each, then shifts itself left by half that total at height 100.
 */
using UnityEngine;

public class CardsController : MonoBehaviour
{	
	public float CardsWidth;
	
	public bool isArrange;
	
	void Awake()
	{
		Clear();
	}
	
	void Start()
	{
		CardsWidth = 0;
	}
	
	void Update()
	{
		if (!isArrange)
		{
		}
	}
	
	private void Clear()
	{
		GameObject[] tempCards = GameObject.FindGameObjectsWithTag("EditorOnly");
		foreach (GameObject tempGO in tempCards)
		{
			Destroy(tempGO);
		}
		CardsWidth = 0;
	}
	
	private void ArrangeGUI()
	{
		CardPanelController[] tempCardPanels;
		tempCardPanels = Resources.FindObjectsOfTypeAll(typeof(CardPanelController)) as CardPanelController[];
		CardsWidth = 0;
		isArrange = true;
		foreach (CardPanelController tempPanel in tempCardPanels)
		{
			// A panel still at zero width has not sized itself yet.
			if (tempPanel.PanelWidth == 0) { isArrange = false; }
			
			CardsWidth += tempPanel.PanelWidth + 2;
			GameObject tempCardGO = tempPanel.GetCardById("0");
			if (tempCardGO)
			{
			}
		}
		
		// Panels of 197 and 261 give a total of 462, so x becomes -231.
		Vector3 tempPos = new Vector3(
		    Mathf.RoundToInt(-CardsWidth / 2),
			100,
			0
		);
		
		this.transform.localPosition = tempPos;
	}
}
