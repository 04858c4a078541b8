namespace com.fenbenix.td.utils.render
{
	using UnityEngine;

	public class TextureSizeUtils
	{
		/// <summary>
		/// Нужно для получения правильного размера изображения спрайта на плоскости с размерами
		/// unityFullScreenPlaneScale в окне разрешения unityScreenResolution
		/// </summary>
		public static Vector2 unityScreenResolution = new Vector2 (1024, 768);
		/// <summary>
		/// 106.666666 is 80 * 1024 / 768, so the plane keeps the 4:3 ratio of the resolution and a
		/// pixel is the same length on both axes. Changing either field changes every later size.
		/// </summary>
		public static Vector2 unityFullScreenPlaneScale = new Vector2 (106.666666f, 80);

		/// <summary>
		/// Нужно, чтобы отмасштабировать устройство сообразно осям (x,y,z)
		/// </summary>
		public static Vector3 widthAxis = Vector3.right;
		/// <summary>
		/// Height runs along Z and depth along Y, so the sprite plane lies in XZ.
		/// </summary>
		public static Vector3 heightAxis = Vector3.forward;
		public static Vector3 depthAxis = Vector3.up;

		/// <summary>
		/// Возвращает размеры приведенные к пространству плоскости камеры
		/// </summary>
		/// <param name="selectedT">Трансформ спрайта которому понадобятся размеры</param>
		/// <param name="texture">Текстура из которой будут получены размеры</param>
		/// <returns>Размеры в пространстве плоскости камеры</returns>
		public static Vector2 GetScaleToTextureSize(Transform selectedT, string texture)
		{
			// The texture must be a Texture2D; any other texture type or a missing one leaves this
			// null and reading its width throws.
			Texture2D mainTexture2D = selectedT.GetComponent<Renderer>().sharedMaterial.GetTexture(texture) as Texture2D;
			// Example with the defaults: a 256x128 texture maps to about 26.67 x 13.33, since both
			// axes use about 0.104 plane units per pixel.
			float coefW = unityFullScreenPlaneScale.x / unityScreenResolution.x * mainTexture2D.width;
			float coefH = unityFullScreenPlaneScale.y / unityScreenResolution.y * mainTexture2D.height;
			
			return new Vector2(coefW, coefH);
		}

		/// <summary>
		/// Возвращает размеры пиксилей приведенные к пространству плоскости камеры
		/// </summary>
		/// <param name="size">Размеры изображения</param>
		/// <returns>Размеры в пространстве плоскости камеры</returns>
		public static Vector2 GetScaleToSize(Vector2 size)
		{
			float coefW = unityFullScreenPlaneScale.x / unityScreenResolution.x * size.x;
			float coefH = unityFullScreenPlaneScale.y / unityScreenResolution.y * size.y;

			return new Vector2 (coefW, coefH);
		}

		/// <summary>
		/// Возвращает размеры приведенные к пространству плоскости камеры
		/// </summary>
		/// <param name="selectedT">Трансформ спрайта которому понадобятся размеры</param>
		/// <returns>Размеры в пространстве плоскости камеры</returns>
		public static Vector2 GetScaleToMainTextureSize(Transform selectedT)
		{
			Texture2D mainTexture2D = selectedT.GetComponent<Renderer>().sharedMaterial.mainTexture as Texture2D;
			float coefW = unityFullScreenPlaneScale.x / unityScreenResolution.x * mainTexture2D.width;
			float coefH = unityFullScreenPlaneScale.y / unityScreenResolution.y * mainTexture2D.height;
			
			return new Vector2 (coefW, coefH);
		}
	}
}
