/*
 * Holds a progress value and label text and pushes each new value straight into the bound UISlider
 * and UILabel; AchievesPanelController writes completed/total here.
 */
using UnityEngine;

public class SliderPercentageController : MonoBehaviour
{
    private float _progressValue;
    private string _textForLabel;

    public UISlider _progressBar;

    public UILabel _loadText;

    void Awake ()
    {
    }

    public float ProgressValue
    {
        get
        {
            return _progressValue;
        }

        set
        {
            // The value is passed to the slider without clamping.
            _progressValue = value;
            _progressBar.sliderValue = _progressValue;
        }
    }

    public string LabelText
    {
        get
        {
            return _textForLabel;
        }

        set
        {
            _textForLabel = value;
            _loadText.text = _textForLabel;
        }
    }
}
