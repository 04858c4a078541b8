// Stand-in for Unity Standard Assets' ImageEffectBase: a camera effect holding its shader and the material made from it.
using UnityEngine;

public class ImageEffectBase : MonoBehaviour
{
	public Shader shader;

	Material _material;

	protected Material material
	{
		get
		{
			if (_material == null)
			{
				_material = new Material(shader);
			}
			return _material;
		}
	}
}
