/*
 * Caps the screen resolution so its longer side is at most 1920 pixels, keeping the aspect ratio
 * and staying fullscreen. When a cap applies, Awake hides the logos object before resizing. Start
 * always sets the logos active again after 0.2 seconds.
 */
using System.Collections;
using UnityEngine;

public class ResolutionLimiter : MonoBehaviour
{
    private const int FullHdWidth = 1920;
    [SerializeField]
    private GameObject _logos;

    public void ApplyResolutionLimits()
    {
        if (Screen.width > FullHdWidth && Screen.width >= Screen.height) {

            AndroidUtils.HideNavigationPanel();
            // Scales by the longer side. A 2560x1440 screen gives k = 0.75 and a new resolution of
            // 1920x1080. The portrait branch turns 1440x2560 into 1080x1920.
            var k = FullHdWidth / (float)Screen.width;
            Screen.SetResolution(FullHdWidth, (int)(Screen.height * k), true);

        } else if (Screen.height > FullHdWidth && Screen.height >= Screen.width) {

            AndroidUtils.HideNavigationPanel();

            var k = FullHdWidth / (float)Screen.height;
            Screen.SetResolution((int)(Screen.width * k), FullHdWidth, true);

        }
    }


	private void Awake ()
	{
        if ((Screen.width > FullHdWidth && Screen.width >= Screen.height) || (Screen.height > FullHdWidth && Screen.height >= Screen.width)) {
		    if (_logos != null)
		        _logos.SetActive(false);
            ApplyResolutionLimits();
        }
	}

    private IEnumerator Start(){
        yield return new WaitForSeconds(.2f);
        if (_logos != null) _logos.SetActive(true);
        AndroidUtils.HideNavigationPanel();

    }
}
