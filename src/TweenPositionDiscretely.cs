/*
 * Moves like TweenPosition but rounds each axis of the interpolated position to a whole number, so
 * 2.5 becomes 2.
 */
using UnityEngine;

public class TweenPositionDiscretely : TweenPosition
{
    #region tween public methods

    protected override void OnUpdate(float factor, bool isFinished)
    {
        Vector3 resultPosition = ((from * (1f - factor)) + (to * factor));
        cachedTransform.localPosition = new Vector3(Mathf.Round(resultPosition.x), Mathf.Round(resultPosition.y), Mathf.Round(resultPosition.z));
    }
    
    #endregion
}
