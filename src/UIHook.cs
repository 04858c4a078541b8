/*
 * Each frame, in edit mode too, reads one number from another transform, that object's panel clip
 * range or the screen size, maps it linearly and writes the result into one property of this
 * object's transform, panel clip range, or slider and its box collider. Source and target are
 * picked separately with the same enum, and the panel and slider components are fetched on first
 * use and cached.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UIHook : MonoBehaviour {

    /// <summary>
    /// ScreenW and ScreenH have a case only on the reading side and UISliderH only on the writing
    /// side, so picking them for the other role leaves the value at 0 or changes nothing.
    /// </summary>
    public enum Param {
        LocalPosX,
        LocalPosY,
        LocalPosZ,
        LocalScaleX,
        LocalScaleY,
        LocalScaleZ,
        PanelW,
        PanelH,
        ScreenW,
        ScreenH,
        UISliderH
    }

    public Transform hookTo;
    public Param hookToParam;
    public Param localParamToChange;
    public float multiplier = 1.0f;
    /// <summary>
    /// Mapping is outValue = value * multiplier + offset; for example, a screen width of 800 with
    /// multiplier 0.5 and offset -10 gives 390.
    /// </summary>
    public float offset;

    private UIPanel hookToPanel;
    private UIPanel thisPanel;
    private UISlider thisSlider;

    void Update() {
        // Screen sizes need no source transform, so they are allowed when hookTo is unset.
        if (hookTo != null || hookToParam == Param.ScreenW || hookToParam == Param.ScreenH) {
            if (hookToPanel == null && hookTo != null) hookToPanel = hookTo.GetComponent<UIPanel>();
            if (thisPanel == null) thisPanel = GetComponent<UIPanel>();
            float value = 0.0f;
            switch (hookToParam) {
                case Param.LocalPosX: value = hookTo.localPosition.x; break;
                case Param.LocalPosY: value = hookTo.localPosition.y; break;
                case Param.LocalPosZ: value = hookTo.localPosition.z; break;
                case Param.LocalScaleX: value = hookTo.localScale.x; break;
                case Param.LocalScaleY: value = hookTo.localScale.y; break;
                case Param.LocalScaleZ: value = hookTo.localScale.z; break;
                // A panel's clipRange holds its width in z and its height in w.
                case Param.PanelW: value = hookToPanel.clipRange.z; break;
                case Param.PanelH: value = hookToPanel.clipRange.w; break;
                case Param.ScreenW: value = Screen.width; break;
                case Param.ScreenH: value = Screen.height; break;
            }
            float outValue = value * multiplier + offset;

            Vector3 localPos = transform.localPosition;
            Vector3 localScale = transform.localScale;
            Vector4 clipRange = thisPanel == null ? Vector4.zero : thisPanel.clipRange;
            switch (localParamToChange) {
                case Param.LocalPosX: localPos.x = outValue; transform.localPosition = localPos; break;
                case Param.LocalPosY: localPos.y = outValue; transform.localPosition = localPos; break;
                case Param.LocalPosZ: localPos.z = outValue; transform.localPosition = localPos; break;
                case Param.LocalScaleX: localScale.x = outValue; transform.localScale = localScale; break;
                case Param.LocalScaleY: localScale.y = outValue; transform.localScale = localScale; break;
                case Param.LocalScaleZ: localScale.z = outValue; transform.localScale = localScale; break;
                // Truncated to int, then raised to at least 1, so 0.7 becomes 1 and 250.9 becomes
                // 250.
                case Param.PanelW: clipRange.z = Mathf.Max(1, (int)outValue); thisPanel.clipRange = clipRange; break;
                case Param.PanelH: clipRange.w = Mathf.Max(1, (int)outValue); thisPanel.clipRange = clipRange; break;
                case Param.UISliderH: {
                    if (thisSlider == null) thisSlider = GetComponent<UISlider>();
                    BoxCollider boxCollider = GetComponent<Collider>() as BoxCollider;
                    thisSlider.fullSize = new Vector2(thisSlider.fullSize.x, outValue);
                    boxCollider.size = new Vector3(boxCollider.size.x, outValue, boxCollider.size.z);
                    // Placing the center at half the height makes the collider span y from 0 to
                    // outValue.
                    boxCollider.center = new Vector3(boxCollider.center.x, outValue / 2.0f, boxCollider.center.z);
                    break;
                }
            }
        }
    }
}
