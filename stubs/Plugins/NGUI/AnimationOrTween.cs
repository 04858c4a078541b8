// Stands in for NGUI 2.x: AnimationOrTween.Trigger (src/AnimationOrTween holds the namespace's other enums).
namespace AnimationOrTween
{
	public enum Trigger { OnClick, OnHover, OnPress }
}
