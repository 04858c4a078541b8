/*
 * Measures NGUI label text and reshapes strings. GetMultilineTextFieldHeight and GetPrintedWidth
 * scale the font's CalculatePrintedSize by the label's transform. GetMultilineTextFieldRect
 * instead walks the processed text glyph by glyph to count wrapped lines. Both multiline methods
 * assign label.lineWidth before measuring.
 */
using System;
using System.Text.RegularExpressions;

using UnityEngine;

public static class TextUtils
{
    public static float GetMultilineTextFieldHeight(UILabel label, int lineWidth)
    {
        float result = 0;
        string[] lines;

        Transform labelTransform = label.transform;
        Vector3 labelScale = labelTransform.localScale;

        label.lineWidth = lineWidth;
        var text = label.text;

        lines = text.Split('\n');
        Vector2 labelRect = label.font.CalculatePrintedSize(label.text, true, UIFont.SymbolStyle.None);
        labelRect.x *= labelScale.x;
        labelRect.y *= labelScale.y;

        // The line count is the printed width over (lineWidth - 20) plus the number of
        // '\n'-separated lines, rounded, then multiplied by y scale plus vertical spacing: width
        // 500, lineWidth 120 and two lines give round(5 + 2) = 7.
        result = (float)(Mathf.RoundToInt(labelRect.x/(label.lineWidth - 20) + lines.Length)*(label.transform.localScale.y + label.font.verticalSpacing));

        return result;
    }

    public static Vector2 GetMultilineTextFieldRect(UILabel label, int lineWidth)
    {
        Vector2 labelRect = Vector2.zero;
        label.lineWidth = lineWidth;

        BMFont mFont = label.font.bmFont;
        string mText = label.processedText;
        int mFinalSpacingX = label.font.horizontalSpacing;
        int mFinalLineHeight = label.font.verticalSpacing;  
        
        // With no valid font, or with empty text, the result stays Vector2.zero.
        if(mFont != null && mFont.isValid && !string.IsNullOrEmpty(mText))
        {
            mText = NGUITools.StripSymbols(mText);

            int textLength = mText.Length;

            unchecked
            {
                int maxWidth = 0;
                int lineHeight = mFont.charSize + mFinalLineHeight;

                int mWidth = 0;
                int mHeight = 0;
                int printedWidth = 0;
                int prevChar = 0;

                for(int i = 0; i < textLength; ++i)
                {
                    char c = mText[i];

                    // A newline records the widest line so far, starts a new line and drops
                    // kerning.
                    if(c == '\n')
                    {
                        if(mWidth > maxWidth) maxWidth = mWidth;
                        mWidth = 0;
                        mHeight += lineHeight;
                        printedWidth = 0;
                        prevChar = 0;
                        continue;
                    }

                    // Other control characters add no width and break kerning.
                    if(c < ' ')
                    {
                        prevChar = 0;
                        continue;
                    }

                    float glyphWidth = 0f;
                    BMSymbol symbol = label.font.MatchSymbol(mText, i, textLength);

                    if(symbol == null)
                    {
                        BMGlyph glyph = mFont.GetGlyph(c);

                        if(glyph != null)
                        {
                            // Kerning against the previous glyph applies only mid-line; characters
                            // without a glyph add nothing.
                            glyphWidth = mFinalSpacingX + (prevChar == 0 ? glyph.advance : glyph.advance + glyph.GetKerning(prevChar));
                            mWidth += (int)glyphWidth;
                            printedWidth += (int)glyphWidth;
                            prevChar = c;
                        }
                    }
                    else
                    {
                        glyphWidth = mFinalSpacingX + symbol.width;
                        mWidth += (int)glyphWidth;
                        printedWidth += (int)glyphWidth;
                        // Jumps to the symbol's last character, so the loop's ++i lands just after
                        // it.
                        i += symbol.length - 1;
                        prevChar = 0;
                    }

                    // Overflow carries into the next wrapped line instead of resetting:
                    // printedWidth 100 with lineWidth 80 leaves 20 and adds one line height.
                    if(printedWidth <= lineWidth) continue;

                    printedWidth -= lineWidth;
                    mHeight += lineHeight;
                }

                // Counts the final line.
                mHeight += lineHeight;
                float s = mFont.charSize <= 0 ? 1f : 1f / mFont.charSize;
                labelRect.x = s*((mWidth <= maxWidth) ? maxWidth : mWidth);
                labelRect.y = s*mHeight;

                // x ends as lineWidth, and multiplying by charSize undoes s, so y is the line
                // count times (charSize + vertical spacing).
                labelRect.x = lineWidth;
                labelRect.y *= mFont.charSize;
            }
        }

        return labelRect;
    }

    public static float GetPrintedWidth(UILabel label)
    {
        float result = 0;

        Transform labelTransform = label.transform;
        Vector3 labelScale = labelTransform.localScale;

        result = label.font.CalculatePrintedSize(label.text, true, UIFont.SymbolStyle.None).x * labelScale.x;

        return result;
    }

    public static void MakeLabelsPixelPerfect(Transform container)
    {
        foreach(UILabel label in container.GetComponentsInChildren<UILabel>())
        {
            label.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Lowercases everything, then uppercases the first character: "hELLO" gives "Hello";
    /// single-character and empty strings are simply uppercased.
    /// </summary>
    public static string FirstLetterToUpper(string str)
    {
        if (str == null)
            return null;
        
        str = str.ToLower();

        if (str.Length > 1)
            return char.ToUpper(str[0]) + str.Substring(1);

        return str.ToUpper();
    }
    
    public static string SpacesToUnderscores(this string str)
    {
        if (str != null)
        {
            // Only literal spaces are replaced, not tabs; null comes back unchanged.
            string result = Regex.Replace(str, " ", "_");
            return result;
        }
        
        return str;
    }
    
        /// <summary>
        /// Capitalizes each space-separated word and lowercases the rest: "hello WORLD" gives
        /// "Hello World". Empty words from repeated spaces still get their separator, so the
        /// spacing is kept.
        /// </summary>
        public static string ToCamel(string str)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            bool firstWord = true;

            foreach (string singleWord in str.Split(' '))
            {
                if (!firstWord)
                    sb.Append(' ');

                if (!string.IsNullOrEmpty(singleWord))
                {
                    string upf = singleWord[0].ToString();
                    sb.Append( upf.ToUpper() + singleWord.ToLower().Remove(0, 1) );
                }

                firstWord = false;
            }

            return sb.ToString();
        }

}
