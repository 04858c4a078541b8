/*
 * Fits a UILabel to the screen. Start takes the font from the LabelViewSizeList on the camera that
 * renders this layer and sets ownerScale to the inverse of that list's targetScale. The first
 * Update lowercases the text once.
 */
using UnityEngine;

public class LabelView : MonoBehaviour
{
    //Если указаный обьект имеет разницу влебо-вправо то указываем в инспекторе targetScale
    public Transform ownerScale;
    private bool activeKostil;

	void Start()
	{
		Camera cameraMe = NGUITools.FindCameraForLayer(gameObject.layer);
		LabelViewSizeList labels = cameraMe.GetComponent<LabelViewSizeList>();
		UIFont font = labels.GetLabelFont();
		UILabel labelME = gameObject.GetComponent<UILabel>();
		
		labelME.font = font;
	    labelME.MakePixelPerfect();
		
		Vector3 size = labels.targetScale.localScale;
		// Inverting cancels targetScale, so a scale of 0.5 gives 2.
		Vector3 scaleNEW = new Vector3(1 / size.x, 1 / size.y, 1);
		
		if (ownerScale)
		{
			ownerScale.localScale = scaleNEW;
		}
	}
	
    void Update()
    {    
       if (!activeKostil){
        activeKostil = true;
        UILabel label = gameObject.GetComponent<UILabel>();
        label.text = label.text.ToLower();
          }
    }
}
