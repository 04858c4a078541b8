/*
 * Drives a loading panel built from a slider child LoaderPB with a Label child, plus an optional
 * ToolTip label. ProgressValue writes to the slider, and LabelText writes the label and also picks
 * a random localized tip. LabelTextNoTooltip leaves the current tip in place. LateUpdate pins
 * info's transform at (0, 50, 0) every frame.
 */
using UnityEngine;
using com.fenbenix.td.core;

public class LoaderPanelController : Mediator
{

    private float _progressValue;
    private string _textForLabel;
    private UISlider _progressBar;
    private UILabel _loadText;
	private UILabel _toolTipText;

	private Vector3 _defPos = new Vector3(0, 50, 0);

	public override void Awake ()
	{
        base.Awake();
		GameObject loader = gameObject.transform.FindChild ("LoaderPB").gameObject;
		if (loader != null) {
			_progressBar = loader.GetComponent<UISlider> ();

			Transform textField = loader.transform.FindChild ("Label");
			if (textField != null) {
				_loadText = textField.GetComponent<UILabel> ();
			}
		}

	    Transform tootTooltipText = transform.FindChild("ToolTip");
	    if (tootTooltipText != null) {
	        _toolTipText = tootTooltipText.GetComponent<UILabel>();
	    }
	}

    public override void LateUpdate()
    {
        base.LateUpdate();
        if(null != info.transform)
        {
            if (info.transform.localPosition != _defPos)
            {
                info.transform.localPosition = _defPos;
            }
        }
    }

	public float ProgressValue {
		get {
			return _progressValue;
		}
        set {
            _progressValue = value;
            // The setter needs the slider found in Awake.
            _progressBar.sliderValue = _progressValue;
        }
	}

	public string LabelText {
		get {
			return _textForLabel;
		}
		set {
			_textForLabel = value;
			_loadText.text = _textForLabel;

			// Integer Random.Range excludes its upper bound, so keys run from 0 to 20, which makes
			// 21 tips.
			string toolTipKey = "#LOAD_TOOL_TIP_" + Random.Range(0,21);
			string toolTip = Localization.instance.Get(toolTipKey);

			// Get returning the key itself is treated as a missing translation.
			if (toolTipKey == toolTip) {
				// Retries random keys until one has a translation; shows no tip if none of the 21
				// tip keys are translated.
				bool anyTip = false;
				for (int i = 0; i < 21 && !anyTip; i++) {
					anyTip = Localization.instance.Get("#LOAD_TOOL_TIP_" + i) != "#LOAD_TOOL_TIP_" + i;
				}
				// This loop can finish because the scan above found at least one translated key.
				while (anyTip && toolTipKey == toolTip) {
					toolTipKey = "#LOAD_TOOL_TIP_" + Random.Range(0, 21);
					toolTip = Localization.instance.Get(toolTipKey);
				}
				if (!anyTip) {
					toolTip = "";
				}
			}

			_toolTipText.text = toolTip;
		}
	}

	/// <summary>
	/// Updates only the main label, keeping whatever tip was last shown.
	/// </summary>
	public string LabelTextNoTooltip {
		get {
			return _textForLabel;
		}
		set {
			_textForLabel = value;
			_loadText.text = _textForLabel;
		}
	}
}
