/*
 * Shows a warning button while SyncManager.ServerStatus holds a status key. Start sets the view,
 * and Update checks the status again every 60th frame, switching the view only when visibility
 * changes. Hovering shows a hint, and clicking shows the localized status in a message box. If the
 * status localizes to the protocol-version error, that message also pops up by itself. Because the
 * flag is static, this pop-up appears at most once across all instances.
 */
using System;
using com.fenbenix.td.social;
using UnityEngine;
using com.fenbenix.objectmodel;

public class ServerStatusController : MonoBehaviour
{
    public UIButtonController button;
    public UISprite buttonIcon;
    public UISprite buttonBackground;
    public Transform glow;
    public GameObject hint;
    public UISprite hintBackground;
    public UILabel hintLabel;

    public bool IsActive { get; private set; }

    void Awake()
    {
        button.Over += HandleButtonOver;
        button.Out += HandleButtonOut;
        button.Click += HandleButtonClick;
        // The hint starts hidden and appears only on hover.
        HideHint();

        // Localized once here and later compared with the localized status text.
        _errorProtocolMsg = Localization.instance.Get("#ERROR_PROTOCOL_VERSION");
    }

    void Start()
    {
        UpdateView(NeedToShow());
    }

    void UpdateView(bool active)
    {
        button.gameObject.SetActive(active);
        hint.gameObject.SetActive(active);

        if (active)
        {
            // When shown, the sprites and glow size are reset and made pixel perfect.
            buttonIcon.spriteName = "no_sync_info";
            buttonBackground.spriteName = "small_but_back";
            glow.localScale = new Vector3(44f, 44f, 0f);
            hintLabel.text = Localization.instance.Get("#OFFLINE_MODE_MESSAGE");
            buttonIcon.MakePixelPerfect();
            buttonBackground.MakePixelPerfect();
            HideHint();
        }

        IsActive = active;
    }

    void Update()
    {
        // Runs on every 60th frame instead of every frame.
        if (Time.frameCount%60 == 0)
        {
            bool active = NeedToShow();
            if (active && !_showErrorProtocolMsg)
            {
                var status = Localization.instance.Get(SyncManager.ServerStatus);
                if (_errorProtocolMsg == status)
                {
                    MessageBoxManager.Instance.Show(
                        Localization.instance.Get("#UNSYNC_DIALOG_TITLE"),
                        _errorProtocolMsg,
                        null,
                        Localization.instance.Get("#OK"),
                        null, null, true);
                    _showErrorProtocolMsg = true;
                }
            }

            if (IsActive != active)
            {
                UpdateView(active);
            }
        }
    }

    private bool NeedToShow()
    {
        return !string.IsNullOrEmpty(SyncManager.ServerStatus);
    }

    private void HandleButtonClick(object sender, EventArgs e)
    {
        HideHint();
        if (string.IsNullOrEmpty(SyncManager.ServerStatus))
            return;

        var status = Localization.instance.Get(SyncManager.ServerStatus);
        MessageBoxManager.Instance.Show(
            Localization.instance.Get("#UNSYNC_DIALOG_TITLE"),
            status,
            null,
            Localization.instance.Get("#OK"),
            null, null, true);
    }

    private void HandleButtonOut(object sender, EventArgs e)
    {
        HideHint();
    }

    private void HandleButtonOver(object sender, EventArgs e)
    {
        ShowHint();
    }

    void ShowHint()
    {
        hintBackground.enabled = true;
        hintLabel.enabled = true;
    }
    
    void HideHint()
    {
        hintBackground.enabled = false;
        hintLabel.enabled = false;
    }

    /// <summary>
    /// When the right button is clicked, logs into the primary social platform, if its controller
    /// exists.
    /// </summary>
    void Handle_DialogResult(object sender, ResultEventArgs e)
    {
		if (e.ClikedButton == "ButtonRight")
		{
			if (SocialPlatformsController.Exists)
				SocialPlatformsController.Instance.LogInPrimary();
		}
	}

    /// <summary>
    /// Static, so it is shared by every instance.
    /// </summary>
    private static bool _showErrorProtocolMsg;
    private string _errorProtocolMsg;
}
