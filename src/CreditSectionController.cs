/*
 * Fills a credits section by stacking instantiated name labels downward, one row per call.
 */
using UnityEngine;

public class CreditSectionController : MonoBehaviour 
{

	public UILabel sectionLabel;
	public GameObject NameLabelPrefab;
	public int rowsNum;

	void Start () {
	
	}

	public void addNameLabel(string nameText)
	{
		GameObject label =(GameObject) Instantiate(NameLabelPrefab);
		UILabel lbl = label.GetComponent<UILabel>();
		label.transform.parent = gameObject.transform;
		lbl.MakePixelPerfect();
		// Rows sit 30 units apart starting 50 below the section origin, so the third label
		// (rowsNum 2) lands at y = -110.
		label.transform.localPosition = new Vector3(0f, -50-30*(rowsNum), 0f);
		lbl.text = nameText;
		rowsNum++;
	}
}
