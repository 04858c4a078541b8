using UnityEngine;

public static class TextureScale
{
	// Nearest-neighbour scaling in place: each new pixel takes the source pixel it falls on.
	public static void Point(Texture2D texture, int width, int height)
	{
		Color[] source = texture.GetPixels();
		int sourceWidth = texture.width;
		int sourceHeight = texture.height;
		Color[] result = new Color[width * height];
		for (int y = 0; y < height; y++)
		{
			int sy = Mathf.Min(sourceHeight - 1, y * sourceHeight / height);
			for (int x = 0; x < width; x++)
			{
				int sx = Mathf.Min(sourceWidth - 1, x * sourceWidth / width);
				result[y * width + x] = source[sy * sourceWidth + sx];
			}
		}
		texture.Resize(width, height);
		texture.SetPixels(result);
		texture.Apply();
	}
}
