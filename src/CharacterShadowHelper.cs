/*
 * Forwards camera pre-cull and post-render callbacks to the CharacterShadow on the parent's
 * Mediator shadowCaster. It resolves that component in Awake and retries the lookup in each
 * callback while it is still null, so a caster assigned later is picked up.
 */
using UnityEngine;

[AddComponentMenu("")]
public class CharacterShadowHelper : MonoBehaviour {

	private CharacterShadow _shadow;

	/// <summary>
	/// Without a parent, Mediator or shadowCaster, _shadow stays null and both callbacks do nothing
	/// until a lookup succeeds.
	/// </summary>
	void Awake()
	{
		if (null != transform.parent)
		{
			Mediator mediator = transform.parent.gameObject.GetComponent<Mediator>();
			if (null != mediator && null != mediator.shadowCaster)
			{
				_shadow = (CharacterShadow)(mediator.shadowCaster.GetComponent(typeof(CharacterShadow)));
			}
		}
	}

	void OnPreCull()
	{
		if (null != transform.parent && null == _shadow)
		{
			Mediator mediator = transform.parent.gameObject.GetComponent<Mediator>();
			if (null != mediator && null != mediator.shadowCaster)
			{
				_shadow = (CharacterShadow)(mediator.shadowCaster.GetComponent(typeof(CharacterShadow)));
			}
		}

		if (null != _shadow)
		{
			_shadow.OnPreCull();
		}
	}
	
	void OnPostRender()
	{
		if (null != transform.parent && null == _shadow)
		{
			Mediator mediator = transform.parent.gameObject.GetComponent<Mediator>();
			if (null != mediator && null != mediator.shadowCaster)
			{
				_shadow = (CharacterShadow)(mediator.shadowCaster.GetComponent(typeof(CharacterShadow)));
			}
		}

		if (null != _shadow)
		{
			_shadow.OnPostRender();
		}
	}
}
