/*
 * Builds a horizontal panel of card buttons and sizes its frame sprites to fit them. Start clones
 * CardInstance CardsNum times under CardsPanel, stores each clone in CardDict under its index
 * string, computes PanelWidth and TypeWidth, then calls ArrangeGUI. ArrangeGUI scales the blink,
 * border and background from PanelWidth and places the panel either at the origin or just right of
 * the panel on AttachGO, which must already be arranged. Update keeps retrying until isArrange is
 * set.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardPanelController : MonoBehaviour
{
	public GameObject Background;
	public GameObject Border;
	public GameObject Blink;
	public GameObject TypePanel;
	public GameObject TypeLabel;
	public GameObject DecorLeft;
	public GameObject DecorRight;
	public GameObject CardsPanel;
	
	public GameObject CardInstance;
	public GameObject AttachGO;
	public float PanelWidth;
	public float TypeWidth;
	
	private UIGrid CardsGrid;
	
	public int CardsNum;
	public Dictionary<string, GameObject> CardDict = new Dictionary<string, GameObject>();
	
	public bool isArrange;
	
	void Awake()
	{
	}
	
	void Start()
	{
		CardsGrid = CardsPanel.GetComponentInChildren<UIGrid>();
		for (int i = 0; i < CardsNum; i++)
		{
			GameObject tempGO = (GameObject)Instantiate(CardInstance);
			// Reparenting keeps the world scale, so the local scale is reset to one afterwards.
			tempGO.transform.parent = CardsPanel.transform;
			tempGO.transform.localScale = Vector3.one;
			CardDict.Add(i.ToString(), tempGO);
			// The lookup goes through CardDict, so the clone must be added before its id can be
			// set.
			CardButtonController tempButton = GetControllerById(i.ToString());
			tempButton.id = i.ToString();
		}
		CardsGrid.Reposition();
		
		// Each card takes 64 units, plus 5 units of margin for the panel: three cards give 197.
		PanelWidth = (CardsNum * 64) + 5;
		TypeWidth = TypeLabel.GetComponentInChildren<UILabel>().relativeSize.x * 25f;
		if (TypeWidth < 90) { TypeWidth = 90f; }
		
		ArrangeGUI();
	}
	void Update()
	{
		if (!isArrange)
		{
			ArrangeGUI();
		}
	}
	void Destroy()
	{
		PanelWidth = 0;
		TypeWidth = 0;
	}
	
	
	public GameObject GetCardById(string id)
	{
		GameObject tempGO = null;
		if (CardDict.ContainsKey(id))
		{
			tempGO = CardDict[id];
		}
		return tempGO;
	}
	
	public CardButtonController GetControllerById(string id)
	{
		CardButtonController tempController = null;
		if (CardDict.ContainsKey(id))
		{
			tempController = CardDict[id].GetComponentInChildren<CardButtonController>();
		}
		return tempController;
	}
	
	
	private void ArrangeGUI()
	{
		Vector3 BlinkPos = new Vector3(
			4f,
			-3f,
			-1f
		);
		Vector3 BlinkScale = new Vector3(
		    PanelWidth - 8,
			22f,
			1f
		);
		Vector3 BorderScale = new Vector3(
		    PanelWidth,
			79f,
			1f
		);
		Vector3 BackgroundScale = new Vector3(
		    PanelWidth + 4,
			86f,
			1f
		);
		Vector3 PanelScale = new Vector3(
		    TypeWidth,
			20f,
			1f
		);
		// With PanelWidth 197 the half is 98.5, which Mathf.Round turns into 98, centring the type
		// panel under the cards.
		Vector3 PanelPos = new Vector3(
		    Mathf.Round(PanelWidth / 2),
			-87f,
			0f
		);
		
		Vector3 LabelPos = new Vector3(
		    Mathf.Round(PanelWidth / 2),
			-84f,
			0f
		);
		
		Vector3 decorRightPos = new Vector3(
		    PanelWidth + 10,
			-22f,
			0f
		);
		
		Blink.transform.localPosition = BlinkPos;
		Blink.transform.localScale = BlinkScale;
		Border.transform.localScale = BorderScale;
		Background.transform.localScale = BackgroundScale;
		TypePanel.transform.localScale = PanelScale;
		TypePanel.transform.localPosition = PanelPos;
		TypeLabel.transform.localPosition = LabelPos;
		
		DecorRight.transform.localPosition = decorRightPos;
		
		if (AttachGO)
		{
			float tempAttachWidth;
			tempAttachWidth = AttachGO.GetComponentInChildren<CardPanelController>().PanelWidth;
			// Until the attached panel is placed, isArrange stays false and Update calls
			// ArrangeGUI again on the next frame.
			if (AttachGO.GetComponentInChildren<CardPanelController>().isArrange)
			{
				Vector3 tempDeckPos = new Vector3( 
					AttachGO.transform.localPosition.x + tempAttachWidth + 4,
					AttachGO.transform.localPosition.y,
					0
				);
				this.transform.localPosition = tempDeckPos;
				isArrange = true;
			}
		}
		else
		{
			this.transform.localPosition = new Vector3(
					0,
					0,
					0
				);
			isArrange = true;
		}
	}
}
