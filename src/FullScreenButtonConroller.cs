/*
 * Keeps a checkbox and the fullscreen state in step: toggling the checkbox flips fullscreen, and
 * changes reported by ScreenUtil update the checkbox.
 */
using UnityEngine;
using System;

public class FullScreenButtonConroller : MonoBehaviour {
	public UIImageCheckbox checkbox;
    private void Awake() {
        Destroy(gameObject);
    }
    void Start () {
        checkbox.isChecked = Application.isEditor ? ScreenUtil.FullScreenEditor : Screen.fullScreen;
        checkbox.IsCheckedChanged += HandleCheckboxIsCheckedChanged;
        ScreenUtil.FullscreenChanged += HandleScreenUtilFullscreenChanged;
    }
    private void HandleScreenUtilFullscreenChanged(bool fullscreen) {
        if (checkbox.isChecked != fullscreen) {
            // Unhooking around SetState stops this update from re-entering the toggle handler.
            checkbox.IsCheckedChanged -= HandleCheckboxIsCheckedChanged;
            checkbox.SetState(fullscreen);
            checkbox.IsCheckedChanged += HandleCheckboxIsCheckedChanged;
        }
    }
    private void HandleCheckboxIsCheckedChanged(object sender, EventArgs e) {
        // Toggles only when the checkbox disagrees with the actual state, so matching values do
        // nothing.
        if (checkbox.isChecked != (Application.isEditor ? ScreenUtil.FullScreenEditor : Screen.fullScreen)) {
            ScreenUtil.ToggleFullscreen();
        }
    }
    private void OnDestroy() {
        // Removes the handler from the static event so it stops calling into this destroyed
        // component.
        ScreenUtil.FullscreenChanged -= HandleScreenUtilFullscreenChanged;
    }
}
