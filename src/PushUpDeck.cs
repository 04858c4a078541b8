/*
 * Raises or lowers this object in local space with an iTween move, over time seconds, between
 * _startPosition and a point upSize above it.
 */
using UnityEngine;

public class PushUpDeck : MonoBehaviour
{
	private bool _activeUP;
	public Vector3 _startPosition;
	public float upSize = 0.05f;
	public float time = 1;


	void Awake()
	{
	
	}
	
	/// <summary>
	/// The getter returns the last value set, not whether the move has finished; _startPosition
	/// must be set beforehand.
	/// </summary>
	public bool SetActiveUP
	{
		set
		{
            _activeUP = value;
            if (_activeUP)
            {
                iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(_startPosition.x, _startPosition.y + upSize, _startPosition.z), "time", time, "islocal", true));
            }
            else
            {
                iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(_startPosition.x, _startPosition.y, _startPosition.z), "time", time, "islocal", true));
            }
		}
		get
		{
			return _activeUP;
		}
	}
}
