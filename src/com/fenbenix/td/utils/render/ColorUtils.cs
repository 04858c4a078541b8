using System;
using UnityEngine;

namespace com.fenbenix.td.utils.render
{
	public static class ColorUtils
	{
		public static Color RandomColor ()
		{
			Color randomColor = new Color(UnityEngine.Random.Range(0f, 1f), UnityEngine.Random.Range(0f, 1f),UnityEngine.Random.Range(0f, 1f));
			
			return randomColor;
		}
		
		public static void SetAlpha(UIWidget[] mWidgets, float a){
			// Alpha is clamped to [0,1]. A null array is ignored, but null entries in it are not
			// skipped.
			if(a < 0f){ a = 0f; }
			else
			if(a > 1f){ a = 1f; }
			
			if(null != mWidgets)
			{
				foreach(UIWidget widget in mWidgets){
					widget.alpha = a;
				}
			}
		}
		
		
		
		#region note to get the float color r =  72/255f, g = 42/255f, b = 30/255f ;

	 	// http://forum.unity3d.com/threads/26404-Converting-HTML-colour-from-int-values-to-float
		//http://forum.unity3d.com/threads/26380-Converting-HTML-hex-colour-to-float
			
		/// <summary>
		/// Gets the hexadecimal representation of the color
		/// </summary>
		/// <param name="color">The color to get the hexidecimal representation of</param>
		/// <param name="includeHash">[optional] Determines whether the hash (#) is included in the result</param>
		/// <returns>The hexadecimal representation of the color</returns>
		public static string ToHex(this Color color, bool includeHash = false)
		{
			
			string r = string.Empty;
			string g = string.Empty;
			string b = string.Empty;
		
			// Floor, not round: 0.5 gives 127 (7F). Channels are expected in [0,1], and alpha is
			// not written.
			int ri = Mathf.FloorToInt(color.r*255f);
			r = ri.ToString("X2");
			
			int gi = Mathf.FloorToInt(color.g*255f);
			g = gi.ToString("X2");
			
			int bi = Mathf.FloorToInt(color.b*255f);
			b = bi.ToString("X2");
			
			return (includeHash ? "#" : string.Empty) + r + g + b;
		}
		
		/// <summary>
		/// Convert hex color to ARGB color. used in Particle Emitter. to set ColorAnimations.
		/// </summary>
		/// <param name="color">Color.</param>
		public static Color FromHex(string color)
		{
			// TrimStart drops every leading '#'. At least six hex digits must follow. Characters
			// after the sixth are ignored, so RRGGBBAA loses its alpha and the result is always
			// opaque. "#FF8000" gives r 1, g 0.502, b 0.
			color = color.TrimStart(new char[] { '#' });
			
			float r =  (HexToInt(color[1]) + HexToInt(color[0]) * 16 ) / 255.0f;
			float g = (HexToInt(color[3]) + HexToInt(color[2]) * 16 ) / 255.0f;
			float b = (HexToInt(color[5]) + HexToInt(color[4]) * 16 ) / 255.0f;
			
			return new Color() {
				r = r,
				g = g,
				b = b,
				a = 1.0f
			};	
		}
		
		/// <summary>
		/// Channels are 0–255 and are not clamped: (72, 42, 30) gives roughly (0.282, 0.165, 0.118,
		/// 1).
		/// </summary>
		public static Color FromInt(int r, int g, int b, int a = 255){
			return new Color ((float)r / 255f, (float)g / 255f, (float)b / 255f, (float) a / 255f);
		}
		
		/// <summary>
		/// Convertes an individual hexidecimal character into an integer.
		/// </summary>
		/// <param name="hexValue">The hexidecimal character to convert to an int</param>
		/// <returns>The integer equivalent of the hexidecimal character</returns>
		static int HexToInt(char hexValue)
		{
			// Accepts upper or lower case. A non-hex character makes int.Parse throw.
			return int.Parse(hexValue.ToString(), System.Globalization.NumberStyles.HexNumber);
		}
		#endregion
	}
}
