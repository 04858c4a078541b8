// Stands in for NGUI 2.x: UIAtlas (+Sprite), UIFont (+SymbolStyle), BMFont, BMGlyph and BMSymbol; sizes come from the glyph data.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public enum Coordinates { Pixels, TexCoords }

	/// <summary>
	/// A sprite holds only a name and two rects here. NGUI's atlas sprite also carries padding
	/// values and a rotated flag.
	/// </summary>
	[System.Serializable]
	public class Sprite
	{
		public string name = "Unity Bug";
		public Rect outer = new Rect(0f, 0f, 1f, 1f);
		public Rect inner = new Rect(0f, 0f, 1f, 1f);
	}

	public Material spriteMaterial;
	public List<Sprite> spriteList = new List<Sprite>();
	public Coordinates coordinates = Coordinates.Pixels;
	[SerializeField] UIAtlas mReplacement;

	public UIAtlas replacement { get { return mReplacement; } set { mReplacement = value == this ? null : value; } }
	public Texture texture { get { return mReplacement != null ? mReplacement.texture : (spriteMaterial != null ? spriteMaterial.mainTexture : null); } }

	public Sprite GetSprite(string name)
	{
		if (mReplacement != null) return mReplacement.GetSprite(name);
		if (string.IsNullOrEmpty(name)) return null;
		foreach (Sprite s in spriteList)
			if (s.name == name) return s;
		return null;
	}
}

[System.Serializable]
public class BMGlyph
{
	public int index;
	public int advance;
	public List<int> kerning;

	public int GetKerning(int previousChar)
	{
		if (kerning != null)
			for (int i = 0; i + 1 < kerning.Count; i += 2)
				if (kerning[i] == previousChar) return kerning[i + 1];
		return 0;
	}
}

[System.Serializable]
public class BMFont
{
	public int charSize = 16;
	public Dictionary<int, BMGlyph> glyphs = new Dictionary<int, BMGlyph>();

	public bool isValid { get { return glyphs.Count > 0; } }

	public BMGlyph GetGlyph(int index)
	{
		BMGlyph g;
		return glyphs.TryGetValue(index, out g) ? g : null;
	}
}

[System.Serializable]
public class BMSymbol
{
	public string sequence;
	public int width;

	public int length { get { return sequence == null ? 0 : sequence.Length; } }
}

public class UIFont : MonoBehaviour
{
	public enum SymbolStyle { None, Uncolored, Colored }

	public BMFont mFont = new BMFont();
	public List<BMSymbol> symbols = new List<BMSymbol>();
	[SerializeField] int mSpacingX;
	[SerializeField] int mSpacingY;
	[SerializeField] UIFont mReplacement;

	public UIFont replacement { get { return mReplacement; } set { mReplacement = value == this ? null : value; } }
	public BMFont bmFont { get { return mReplacement != null ? mReplacement.bmFont : mFont; } }
	public int size { get { return mReplacement != null ? mReplacement.size : mFont.charSize; } }
	public int horizontalSpacing { get { return mReplacement != null ? mReplacement.horizontalSpacing : mSpacingX; } set { if (mReplacement != null) mReplacement.horizontalSpacing = value; else mSpacingX = value; } }
	public int verticalSpacing { get { return mReplacement != null ? mReplacement.verticalSpacing : mSpacingY; } set { if (mReplacement != null) mReplacement.verticalSpacing = value; else mSpacingY = value; } }

	public BMSymbol MatchSymbol(string text, int offset, int textLength)
	{
		if (mReplacement != null) return mReplacement.MatchSymbol(text, offset, textLength);
		BMSymbol best = null;
		foreach (BMSymbol s in symbols)
			if (s.length > 0 && offset + s.length <= textLength && string.CompareOrdinal(text, offset, s.sequence, 0, s.length) == 0 && (best == null || s.length > best.length))
				best = s;
		return best;
	}

	// Width in font units of one character (or symbol) at text[i]; a font without glyph data gives every character one unit.
	float Advance(string text, ref int i, ref int prev, bool symbolsOn)
	{
		BMFont f = bmFont;
		int unit = Mathf.Max(1, size);
		BMSymbol sym = symbolsOn ? MatchSymbol(text, i, text.Length) : null;
		if (sym != null)
		{
			i += sym.length - 1;
			prev = 0;
			return (float)(sym.width + horizontalSpacing) / unit;
		}
		char c = text[i];
		if (!f.isValid) { prev = c; return 1f; }
		BMGlyph g = f.GetGlyph(c);
		if (g == null) { prev = 0; return 0f; }
		float w = (float)(g.advance + horizontalSpacing + (prev != 0 ? g.GetKerning(prev) : 0)) / unit;
		prev = c;
		return w;
	}

	float LineHeight { get { return bmFont.isValid ? (float)(size + verticalSpacing) / Mathf.Max(1, size) : 1f; } }

	public Vector2 CalculatePrintedSize(string text, bool encoding = true, SymbolStyle symbolStyle = SymbolStyle.None)
	{
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		if (encoding) text = NGUITools.StripSymbols(text);
		float width = 0f, line = 0f;
		int lines = 1, prev = 0;
		for (int i = 0; i < text.Length; ++i)
		{
			if (text[i] == '\n') { width = Mathf.Max(width, line); line = 0f; prev = 0; ++lines; continue; }
			if (text[i] < ' ') { prev = 0; continue; }
			line += Advance(text, ref i, ref prev, encoding && symbolStyle != SymbolStyle.None);
		}
		return new Vector2(Mathf.Max(width, line), lines * LineHeight);
	}

	// Breaks the text into lines no wider than width (font units), words first; false when it had to cut lines or height.
	public bool WrapText(string text, out string finalText, float width, float height, int lines, bool encoding, SymbolStyle symbolStyle)
	{
		finalText = "";
		if (string.IsNullOrEmpty(text)) return true;
		int maxLines = lines > 0 ? lines : int.MaxValue;
		if (height > 0f) maxLines = Mathf.Min(maxLines, Mathf.Max(1, Mathf.FloorToInt(height / LineHeight)));
		bool symbolsOn = encoding && symbolStyle != SymbolStyle.None;
		StringBuilder sb = new StringBuilder();
		int count = 1, lineStart = 0, lastSpace = -1, prev = 0;
		float line = 0f;
		bool fits = true;
		for (int i = 0; i < text.Length; ++i)
		{
			char c = text[i];
			if (c == '\n')
			{
				if (++count > maxLines) { sb.Append(text, lineStart, i - lineStart); fits = false; break; }
				sb.Append(text, lineStart, i - lineStart + 1);
				lineStart = i + 1; lastSpace = -1; line = 0f; prev = 0;
				continue;
			}
			if (c == ' ') lastSpace = i;
			if (encoding && c == '[')
			{
				int end = text.IndexOf(']', i);
				if (end > i && (end - i == 2 && text[i + 1] == '-' || end - i == 7)) { i = end; continue; }
			}
			if (c < ' ') continue;
			int at = i;
			float w = Advance(text, ref i, ref prev, symbolsOn);
			if (line + w > width && at > lineStart)
			{
				int cut = lastSpace > lineStart ? lastSpace : at;
				if (++count > maxLines) { sb.Append(text, lineStart, cut - lineStart); fits = false; break; }
				sb.Append(text, lineStart, cut - lineStart).Append('\n');
				lineStart = lastSpace > lineStart ? lastSpace + 1 : at;
				lastSpace = -1; prev = 0;
				i = lineStart - 1;
				line = 0f;
				continue;
			}
			line += w;
		}
		if (fits) sb.Append(text, lineStart, text.Length - lineStart);
		finalText = sb.ToString();
		return fits;
	}
}
