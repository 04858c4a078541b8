/*
 * Shows a message box with up to three buttons and a tint backdrop, turning a click into a result
 * string equal to the clicked object's name. The box delivers that string to two separate
 * subscriber lists, the ReturnResult event and the public ReturnResultDelegate field. Awake wires
 * the clicks and clears isArrange, so the first Update sizes the panel and caption to the text
 * once.
 */
using UnityEngine;
using System;

public class MessageBoxController : MonoBehaviour {
    public UILabel captionLabel;
    public UILabel messageLabel;
    public UISlicedSprite captionBg;
    public UISlicedSprite panelBg;
    public GameObject buttonPanel;
    public UIButtonController tint;
    public UIButtonController buttonLeft;
    public UIButtonController buttonRight;
    public UIButtonController buttonCenter;
    public EventHandler<ResultEventArgs> ReturnResultDelegate;  // старый делегат, к сожалению он public был и от него многие зависели.

    private EventHandler<ResultEventArgs> returnResult;

    public event EventHandler<ResultEventArgs> ReturnResult
    {
        add
        {
            // The event stores into the private returnResult; Close invokes it before
            // ReturnResultDelegate.
            returnResult += value;
        }
        remove
        {
            returnResult -= value;
        } 
    }

    /// <summary>
    /// Awake sets this to false, so layout happens on the first Update; setting it false later
    /// forces a relayout.
    /// </summary>
    public bool isArrange = true;
    public int PanelWidth = 350;

    public object ContentObject { get; set; }
    public bool IsModal { get; set; }

    public virtual void Awake() {
        if (buttonLeft != null)
            buttonLeft.Click += HandleButtonClick;
        if (buttonRight != null)
            buttonRight.Click += HandleButtonClick;
        if (buttonCenter != null)
            buttonCenter.Click += HandleButtonClick;
        if (tint != null)
            tint.Click += HandleButtonClick;
        isArrange = false;
    }

    private void HandleButtonClick(object sender, EventArgs e) {
        UIButtonController controller = sender as UIButtonController;
        if (controller == tint) {
            // In a modal box, clicks on the backdrop are ignored.
            if (IsModal) return;
            int count = 0;
            string res = controller.name;
            if (buttonLeft != null && buttonLeft.IsVisible) {
                res = buttonLeft.name;
                count++;
            }
            if (buttonRight != null && buttonRight.IsVisible) {
                res = buttonRight.name;
                count++;
            }
            if (buttonCenter != null && buttonCenter.IsVisible) {
                res = buttonCenter.name;
                count++;
            }
            // With no visible buttons the tint's own name is returned; with one, that button's
            // name, e.g. only the center button visible closes with its name; with two or more the
            // backdrop click does nothing, so the user must choose.
            if ( count < 2)
                Close(res);
        }
        else {
            Close(controller.name);
        }
    }

    public void Update() {
        if (!isArrange)
            Arrange();
    }

    private void Arrange() {
        // Measures the message wrapped to the panel width minus 80, e.g. 270 for the default 350.
        float have_height = TextUtils.GetMultilineTextFieldHeight(messageLabel, PanelWidth - 80);
        if ( have_height < 120)
            have_height = 120;
        // With a 90-unit message, height clamps to 120, the panel becomes 175 high, buttons sit at
        // y −60, and the caption background sits at 118.
        panelBg.transform.localScale = new Vector3(PanelWidth, have_height + 55, 1);
        buttonPanel.transform.localPosition = new Vector3(0, Mathf.Round(-have_height / 2), -6);
        captionBg.transform.localPosition = new Vector3(0, Mathf.Round(have_height / 2) + 58, 0);
        float have_width = TextUtils.GetPrintedWidth(captionLabel) + 140;
        // The caption background is the caption's width plus 140, capped at PanelWidth − 20, e.g.
        // 330.
        if (have_width + 20 > PanelWidth)
            have_width = PanelWidth - 20;
        captionBg.transform.localScale = new Vector3(have_width, 50, 1);
        captionLabel.transform.localPosition = new Vector3(0, Mathf.Round(have_height / 2) + 65, 0);
        isArrange = true;
    }

    public virtual void Close(string result) {
        MessageBoxManager.Instance.HidePadHelper("MessageBox" + GetInstanceID());
        // Unity defers Destroy to the end of the frame, so the handlers below still run with the
        // object intact.
        Destroy(gameObject);
        if (returnResult != null) {
            // Each subscriber list gets its own ResultEventArgs carrying the same result and
            // ContentObject.
            returnResult(this, new ResultEventArgs(result, ContentObject));
        }
        if (ReturnResultDelegate != null) {
            ReturnResultDelegate(this, new ResultEventArgs(result, ContentObject));
        }
    }



}
