/*
 * Replaces marker symbols in a UILabel's text with sprites, and each symbol is paired with the
 * sprite at the same index. When the text changes, the sprite of each symbol found is placed near
 * the end of the wrapped text, and the symbol is replaced with two spaces. The result is stored,
 * so later frames do nothing until the text changes again.
 */
using UnityEngine;

public class TextImageReplacer : MonoBehaviour
{
	public string[] symbols = new string[3] { "@", "®", "©" };

	public UISprite[] sprites;

	private UILabel _label;

	private UIFont _font;

	private string _lastText = string.Empty;

	private void Awake()
	{
		_label = GetComponent<UILabel>();
		_font = _label.font;
	}

	private int LineEndingsCount(string text)
	{
		int pos = 0;
		int count = 0;
		// The search begins at index 1, so a newline at index 0 is not counted; "a\nb\nc" gives 2.
		while ((pos = text.IndexOf("\n", pos + 1)) >= 0)
		{
			count++;
		}
		return count;
	}

	private void Update()
	{
		// If no symbol is found, _lastText is left unchanged and the loop runs again on the next
		// frame.
		if (_label == null || _lastText.Equals(_label.text))
		{
			return;
		}
		for (int i = 0; i < symbols.Length; i++)
		{
			int index = _label.text.IndexOf(symbols[i]);
			if (index < 0)
			{
				sprites[i].gameObject.SetActive(false);
				continue;
			}
			// The wrap width is lineWidth divided by the x scale, so wrapping works in unscaled
			// font units; the sizes below are scaled back.
			_font.WrapText(_label.text, out var text, _label.lineWidth / base.transform.localScale.x, 1000f, _label.maxLineCount, true, UIFont.SymbolStyle.Colored);
			int lineBreaks = LineEndingsCount(text);
			Vector2 lastLineSize = _font.CalculatePrintedSize(text.Substring(Mathf.Max(0, text.LastIndexOf("\n"))), true, UIFont.SymbolStyle.Colored);
			lastLineSize.Scale(base.transform.localScale);
			Vector2 symbolSize = _font.CalculatePrintedSize(symbols[i], true, UIFont.SymbolStyle.None);
			symbolSize.Scale(base.transform.localScale);
			Vector3 localPosition = base.transform.localPosition;
			// Moves down half a symbol height per line break, and left by half the gap between the
			// last line's width and the symbol's width, plus 5.
			localPosition.y -= (float)lineBreaks * symbolSize.y / 2f;
			localPosition.x -= (lastLineSize.x - symbolSize.x) / 2f + 5f;
			sprites[i].gameObject.SetActive(true);
			sprites[i].transform.localPosition = localPosition;
			_label.text = _label.text.Replace(symbols[i], "  ");
			_lastText = _label.text;
		}
	}
}
