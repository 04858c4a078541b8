/*
 * Keeps or removes its game object in Awake by checking Platforms.IsTegra4 against the serialized
 * Include/Exclude choice; when the object is kept, only this component is destroyed.
 */
using UnityEngine;

public class Tegra4Specific : MonoBehaviour
{
	private enum BhvType
	{
		Include,
		Exclude
	}

	[SerializeField]
	private BhvType _behaviorForTegra4 = BhvType.Include;

	public bool IncludeOnTegra
	{
		get { return _behaviorForTegra4 == BhvType.Include; }
	}

	protected void Awake()
	{
		bool isTegra4Platform = Platforms.IsTegra4;

		if (_behaviorForTegra4 == BhvType.Include && !isTegra4Platform)
			DestroyImmediate(gameObject);
		else
			if (_behaviorForTegra4 == BhvType.Exclude && isTegra4Platform)
				DestroyImmediate(gameObject);
			else
				Destroy(this);
	}
}
