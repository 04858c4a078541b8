namespace com.fenbenix.td.utils.shadow
{
	using UnityEngine;

	/** Utilite class for create shadow for target object
	 * 
	 * INPUT: object like a target for create shadow
	 * OUTPUT: return new GameObject with CharacterShadow component
	 */
	public class ShadowFactory : Object
	{
		public static GameObject CreateShadow(string shadowContainerName, GameObject target, float castDistance = 8.0f, float lightness = 0.4f, int textureSize = 128)
		{
			GameObject shadowContainer = new GameObject(shadowContainerName + "Container");
			// A scene object named "ShadowCasterSource" must exist; without it Find returns null
			// and the parenting below throws.
			GameObject shadowParentContainer = GameObject.Find ("ShadowCasterSource");
			
			shadowContainer.AddComponent<CharacterShadow>();
			shadowContainer.transform.parent = shadowParentContainer.transform;
			// The container sits at the source's position, not at the target's.
			shadowContainer.transform.position = shadowParentContainer.transform.position;
			
			CharacterShadow css = shadowContainer.GetComponent<CharacterShadow>();
			css.castingDistance = castDistance;
			css.lightness = lightness;
			css.textureSize = textureSize;
			css.target = target;
				
			return shadowContainer;
		}
	}
}
