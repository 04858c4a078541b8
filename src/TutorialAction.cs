/*
 * Holds one tutorial step as serialized data and turns a named scene object into a target point
 * for the tutorial overlay. PrepareCoords and PrepareCardCoords look the object up, take its
 * pivot's world position, convert it into the prefab's local space and add offsetX/offsetY,
 * overwriting x and y. TutorialManager calls them before animating toward the step, using
 * PrepareCardCoords for SelectCard triggers. When objectName is empty, the stored x, y and sizes
 * are used as they are.
 */
using com.fenbenix.td.utils;
using com.fenbenix.td.core;
using System.Xml.Serialization;
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;

[System.Serializable]
public class TutorialAction
{
	/// <summary>
	/// Target centre in prefab-local space; each Prepare call replaces it when objectName is set
	/// and the object is found.
	/// </summary>
	public float x;
	public float y;
	public int sizeX;
	public int sizeY;
	[XmlAttribute("logName")]
	public string logName  = string.Empty;
	public bool hintModal;
	public float offsetX;
	public float offsetY;

	public float targetOffsetX;
	public float targetOffsetY;

	public float arrowOffsetX;
	public float arrowOffsetY;

	public bool arrow;

	public int maskType = 0;
	public bool isLock;
	
	
	/// <summary>
	/// Seconds TutorialManager waits, with the UI camera locked, before showing this step; zero or
	/// less skips the wait.
	/// </summary>
	public int delay;
	public string dialogImage;
	public bool hideSkip;

	public string hint = string.Empty;
	public string dialogIcon = "Dialog_icons_info_red";
	public string objectName = string.Empty;
	/// <summary>
	/// TutorialManager moves past this step only when a raised trigger equals this one and
	/// triggerValue is empty or matches exactly.
	/// </summary>
	[XmlAttribute("trigger")]
	public TutorialTrigger trigger;
	[XmlAttribute("triggerValue")]
	public string triggerValue = string.Empty;
	
	public bool isHint
	{
		get { return hint.Length > 0; }
	}
	
	/// <summary>
	/// Подготавливаем координаты для игрового объекта.
	/// </summary>
	/// <param name="prefab">Prefab.</param>
	public void PrepareCoords(GameObject prefab)
	{
		if (objectName.Length > 0) // Если задано имя объекта
		{
			GameObject obj = GameObject.Find(objectName); // Получаем его по имени
			if (obj)
			{
				Vector3 posWorld = obj.transform.TransformPoint(new Vector3(0, 0, 0));
				// For example, an object at prefab-local (100, 50) with offsets (10, -5) gives x =
				// 110 and y = 45; sizeX and sizeY are left untouched.
				Vector3 posLocalPrefab = prefab.transform.InverseTransformPoint(posWorld); // Переводим в координаты префаба
				x = posLocalPrefab.x + this.offsetX; // И получаем нужные координаты
				y = posLocalPrefab.y + this.offsetY; // И получаем нужные координаты
				if (objectName.Equals("001"))
				{
					y = -84;
				}
			} else {
				// When the lookup fails, x and y keep their previous values.
				Logger.LogError("Could not find \"" + objectName + "\" for tutorial step!");
			}
		}
	}
	
	/// <summary>
	/// Подготавливаем координаты для игрового объекта (карта).
	/// </summary>
	/// <param name="prefab"></param>
	public void PrepareCardCoords(GameObject prefab)
	{
		if (objectName.Length > 0) // Если задано имя объекта
		{
			GameObject obj = GameObject.Find(objectName); // Получаем его по имени
			// When no scene object has that name, objectName is read as a Cards member name and
			// matched against card views in the selector, collection and shop lists; Enum.Parse
			// throws for a name that is not a Cards member once a card view with a controller is
			// checked.
			if (null == obj)
			{
				GameObject cardSelectorObj = GameObject.Find("CardSelector");
				CardSelector cardSelectorComp = null;
				if (null != cardSelectorObj)
				{
					cardSelectorComp = cardSelectorObj.GetComponent<CardSelector>();
				}
				if (null != cardSelectorComp && null != cardSelectorComp.listSelector && null != cardSelectorComp.listSelector.Items)
				{
					// No loop stops at a match, so the last match wins: a shop item over a
					// collection item over a selector item.
					foreach (GameObject i in cardSelectorComp.listSelector.Items)
					{
						MediumCardController controllerComponent = i.GetComponent<MediumCardController>();
						if (null != controllerComponent && controllerComponent.Card.Key == (Cards)Enum.Parse(typeof(Cards), objectName))
						{
							obj = i;
						}
					}
				}
				
				GameObject collectionPanelObj = GameObject.Find("CollectionPanel");
				PanelCollectionController panelComp = null;
				if (null != collectionPanelObj)
				{
					panelComp = collectionPanelObj.GetComponent<PanelCollectionController>();
				}
				if (null != panelComp && null != panelComp.listTower && null != panelComp.listTower.Items)
				{
					foreach (GameObject i in panelComp.listTower.Items)
					{
						MediumCardController controllerComponent = i.GetComponent<MediumCardController>();
						if (null != controllerComponent && controllerComponent.Card.Key == (Cards)Enum.Parse(typeof(Cards), objectName))
						{
							obj = i;
						}
					}
				}
				
				GameObject shopPanelObj = GameObject.Find("ShopPanel");
				ShopPanelController shopComp = null;
				if (null != shopPanelObj)
				{
					shopComp = shopPanelObj.GetComponent<ShopPanelController>();
				}
				if (null != shopComp && null != shopComp.boosters && null != shopComp.boosters.Items)
				{
					foreach (GameObject i in shopComp.boosters.Items)
					{
						MediumCardController controllerComponent = i.GetComponent<MediumCardController>();
						if (null != controllerComponent && controllerComponent.Card.Key == (Cards)Enum.Parse(typeof(Cards), objectName))
						{
							obj = i;
						}
					}
				}
				
			}
			
			if (obj) // Если объект найден - можно получать его координаты.
			{
				// With a gamepad connected, the found card becomes its panel's first element
				// before the panel's activation handler is invoked.
				if(PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
				{
					PadControllerClick padCTRL = obj.GetComponent<PadControllerClick>();
					if(padCTRL != null && padCTRL.PanelController != null)
					{
						padCTRL.PanelController.firstElement = padCTRL;
						padCTRL.PanelController.panel_EventActivated(null, null);
					}		
				}
				
				Vector3 posWorld = obj.transform.TransformPoint(new Vector3(0, 0, 0));
				Vector3 posLocalPrefab = prefab.transform.InverseTransformPoint(posWorld); // Переводим в координаты префаба
				x = posLocalPrefab.x + this.offsetX; // И получаем нужные координаты
				y = posLocalPrefab.y + this.offsetY; // И получаем нужные координаты
				
			} else {
				Logger.LogError("Could not find \"" + objectName + "\" for tutorial step!");
			}
		}
	}
}
