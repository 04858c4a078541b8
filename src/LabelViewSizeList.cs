/*
 * Derives a working screen height at which a baseScreenWidth by baseScreenHeight layout fits,
 * scales targetScale by that height over baseScreenHeight, and lets labels choose a font by that
 * height through GetLabelFont. Awake has to run before any call to GetLabelFont, because
 * _screenHeight is set there. Setting makeHD at runtime rebuilds the height ranges once from
 * Update.
 */
using System;
using UnityEngine;

public class LabelViewSizeList : MonoBehaviour
{
	[Serializable]
	public class LabelData
	{
		public UIFont labelPref;
		public int sizeHeightMin = 100;
		public int sizeHeightMax = 100;
	}
	
	public UIFont defaultFont;
	public LabelData[] labelList;
	public Transform targetScale;
	public Transform screenBtn;
	public Transform leftBtn;
	public Transform rightBtn;

    //Высота рабочего разрешения
    public float baseScreenWidth = 2048;
    public float baseScreenHeight = 1536;
	
	//Выбранный высоту рабочего поля
	private float _screenHeight;
    public bool runSourceSize;
    public bool makeHD;

    void Awake()
    {
        Vector2 size;
        if (!runSourceSize)
        {
            size = new Vector2(Screen.width, Screen.height);
        }
        else
        {
            size = new Vector2(2048, 1536);
        }
        _screenHeight = size.y;

        // This is the height the screen width allows at the base aspect, and the smaller of it and
        // the real height wins. At 1920 by 1080 it is 1440, so 1080 is kept and the scale becomes
        // 1080/1536, about 0.70.
        float tempSize = size.x / baseScreenWidth * baseScreenHeight;
        if (tempSize < _screenHeight)
            _screenHeight = tempSize;
	
        float scaleCoef = _screenHeight / baseScreenHeight;
		
	    targetScale.localScale = new Vector3(scaleCoef, scaleCoef, 1f);
        if (screenBtn)
        {
            // The screen button is scaled to the raw pixel size, not to the fitted height.
            screenBtn.localScale = new Vector3(size.x, size.y, 1);
        }
        if (size.y >= 1536)
        {
            if (leftBtn)
            {
                leftBtn.localScale = new Vector3(2, 2, 1);
            }
            if (rightBtn)
            {
                rightBtn.localScale = new Vector3(2, 2, 1);
            }
        }
    }
	
    public UIFont GetLabelFont ()
    {
	    foreach (LabelData ld in labelList)
	    {
		    // Ranges are inclusive and the first matching entry wins; if none matches, the default
		    // font is returned.
		    if (ld.sizeHeightMin <= _screenHeight && ld.sizeHeightMax >= _screenHeight)
		    {
			    return ld.labelPref;
		    }
	    }
	    return defaultFont;
    }

    void Update()
    {    
        if (makeHD)
        {
            ArrangeGUI();
            makeHD = false;
        }
    }

    private void ArrangeGUI()
    {
        // Replaces the list with four touching inclusive ranges from 100 to 1536 and looks up
        // targetScale by name; Awake's scaling is not rerun.
        baseScreenHeight = 1536;
        labelList = new LabelData[4];

        LabelData range = new LabelData();
        range.sizeHeightMin = 100;
        range.sizeHeightMax = 768;
        labelList[0] = range;
        range = new LabelData();
        range.sizeHeightMin = 769;
        range.sizeHeightMax = 1024;
        labelList[1] = range;
        range = new LabelData();
        range.sizeHeightMin = 1025;
        range.sizeHeightMax = 1200;
        labelList[2] = range;
        range = new LabelData();
        range.sizeHeightMin = 1201;
        range.sizeHeightMax = 1536;
        labelList[3] = range;

        targetScale = GameObject.Find("ComicsBook").transform;
    }
}
