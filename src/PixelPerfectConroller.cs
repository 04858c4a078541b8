/*
 * Calls MakePixelPerfect again whenever a sprite's name changes, and toggles enabled off and on to
 * refresh the sprite; it can optionally remove itself after the first change.
 */
using UnityEngine;

public class PixelPerfectConroller : MonoBehaviour
{
	public UIWidget target;

	public bool destroyAfterUse;

	public bool refreshEnable = true;

	private UISprite _sprite;

	private UILabel _label;

	private string _last;

	private void Awake()
	{
		if (target == null)
		{
			target = GetComponent<UIWidget>();
		}
		if (target != null)
		{
			_sprite = target as UISprite;
			if (_sprite == null)
			{
				_label = target as UILabel;
			}
		}
	}

	private void Update()
	{
		// _last starts null, so the first Update always handles the sprite once.
		if (_sprite != null && _sprite.spriteName != _last)
		{
			_last = _sprite.spriteName;
			_sprite.MakePixelPerfect();
			if (refreshEnable && _sprite.enabled)
			{
				_sprite.enabled = false;
				_sprite.enabled = true;
			}
			if (destroyAfterUse)
			{
				Object.Destroy(this);
			}
		}
		else if (_label != null && _label.text != _last)
		{
			// For a label target, _last is never assigned, so the first frame whose text is
			// non-null removes this component.
			Object.Destroy(this);
		}
	}
}
