/*
 * Rewrites the tap-to-start prompt when a gamepad is connected. It turns off localization on the
 * label, shows the button sprite and lays out the "#GAMEPAD_PRESS_A" text around that sprite. If
 * the text contains an {A} marker, the part before it stays in the label, the part after goes into
 * a cloned label, and the sprite sits between the two; otherwise the sprite follows the whole
 * text. Without a gamepad, localization is re-enabled and the sprite is hidden.
 */
using com.fenbenix.td.gui;
using UnityEngine;

public class TapToStartController : MonoBehaviour
{
    [SerializeField]
    private UILabel _label;
    [SerializeField]
    private UISprite _buttonSprite;

    private UILabel _additionalLabel;

    // Use this for initialization
    void Start ()
    {
        UILocalize localize = _label != null ? _label.GetComponent<UILocalize>() : null;

        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            if (_label == null || _buttonSprite == null)
            {
                return;
            }

            if (localize != null)
            {
                localize.enabled = false;
            }

            float scale = _label.transform.localScale.y;
            _buttonSprite.transform.localScale = Vector3.one * scale;
            float labelScale = _label.transform.localScale.y;
            string button_A_locStr = Localization.Localize("#GAMEPAD_PRESS_A");
            if (button_A_locStr.Contains("{A}"))
            {
                Debug.Log(_label.transform.localPosition);
                // Splitting "Press {A} to start" gives "Press " and " to start". A marker at
                // either end leaves an empty part that is dropped, and fewer than two words ends
                // Start with localization already off.
                string[] words = button_A_locStr.Split(new string[] { "{A}" }, 3, System.StringSplitOptions.RemoveEmptyEntries);
                if (words.Length < 2)
                {
                    return;
                }
                string firstWord = words[0];
                string secondWord = words[1];

                Vector2 firstSize = _label.font.CalculatePrintedSize(firstWord, true, UIFont.SymbolStyle.None) * labelScale;
                Vector2 secondSize = _label.font.CalculatePrintedSize(secondWord, true, UIFont.SymbolStyle.None) * labelScale;

                if (_additionalLabel == null)
                {
                    GameObject labelCopy = Object.Instantiate(_label.gameObject) as GameObject;
                    labelCopy.transform.parent = _label.transform.parent;
                    labelCopy.transform.localScale = _label.transform.localScale;
                    _additionalLabel = labelCopy.GetComponent<UILabel>();
                    // The clone loses its UILocalize so that component cannot overwrite the text
                    // set below.
                    Object.DestroyImmediate(labelCopy.GetComponent<UILocalize>());
                }

                _label.text = firstWord;
                _additionalLabel.text = secondWord;
                _buttonSprite.gameObject.SetActive(true);

                // Adds the widths of both texts plus one label-scale unit for the sprite, whose
                // scale was set equal to the label's.
                float fullSize = firstSize.x + secondSize.x + scale;

                // Works out to x = -fullSize/4 with y unchanged; a fullSize of 200 puts the label
                // at x -50.
                _label.transform.localPosition = -new Vector3(fullSize * 0.5f, -_label.transform.localPosition.y*2, 0f)* 0.5f;
                // Each later item steps right by half the previous width plus half its own,
                // placing items centre to centre.
                _buttonSprite.transform.localPosition =
                    _label.transform.localPosition + new Vector3(firstSize.x, 0, 0) * 0.5f + new Vector3(labelScale*0.5f, 0, 0);

                _additionalLabel.transform.localPosition = _buttonSprite.transform.localPosition + 
                        new Vector3(labelScale * 0.5f, 0, 0) + new Vector3(secondSize.x, 0, 0) * 0.5f;
            }
            else
            {
                _label.text = button_A_locStr;
                Vector2 size = _label.font.CalculatePrintedSize(_label.text, true, UIFont.SymbolStyle.None) * labelScale;
                _buttonSprite.gameObject.SetActive(true);
                _buttonSprite.transform.localScale = _label.transform.localScale;
                // Equals labelScale. With labelScale 40 and a text width of 300, the sprite lands
                // at x 170 and the label moves 20 to the left.
                float delimeter = 2.0f * labelScale *0.5f;
                Vector3 delimeterVec = new Vector3(delimeter * 0.5f, 0, 0);
                _buttonSprite.transform.localPosition = new Vector3(size.x * 0.5f + delimeter, _buttonSprite.transform.localPosition.y, 0)-delimeterVec;
                _label.transform.localPosition -= delimeterVec;
            }
            Debug.Log(_label.transform.localPosition);
        }
        else
        {
            if (localize != null)
            {
                localize.enabled = true;
            }
            if (_buttonSprite != null)
            {
                _buttonSprite.gameObject.SetActive(false);
            }
        }
    }
}
