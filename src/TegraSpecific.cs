/*
 * Destroys its game object immediately in Awake when Platforms.IsTegra disagrees with the
 * serialized Include/Exclude setting; otherwise it removes only this component and leaves the
 * object.
 */
using UnityEngine;

public class TegraSpecific : MonoBehaviour
{
	private enum BhvType
	{
		Include,
		Exclude
	}

	[SerializeField]
	private BhvType _behaviorForTegra = BhvType.Include;
	
	protected void Awake()
	{
		bool isTegraPlatform = Platforms.IsTegra;
		
		if (_behaviorForTegra == BhvType.Include && !isTegraPlatform)
			DestroyImmediate(gameObject);
		else
			if (_behaviorForTegra == BhvType.Exclude && isTegraPlatform)
				DestroyImmediate(gameObject);
			else
				Destroy(this);
	}
}
