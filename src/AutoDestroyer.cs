/*
 * Removes its game object after a delay once Run starts the timer, or at Win or GameOver. It
 * either releases the object through its reusable component or destroys it outright.
 * InitWithGameManager must run first for the release path to be used.
 */
using com.fenbenix.td.core;
using System;
using UnityEngine;

public class AutoDestroyer : MonoBehaviour
{
  /// <summary>
  /// Negative means stopped; Run sets zero and Stop sets -1.
  /// </summary>
  private float _destroyTimer = -1f;
  private float _delay;
  private com.fenbenix.td.utils.pool.IReusable _reusableObject;

  public float SetDelay
  {
    set
    {
      this._delay = value;
    }
  }

  public void InitWithGameManager()
  {
    if (this._reusableObject == null)
      this._reusableObject = this.gameObject.GetComponent<GameEntity>();
    if (this._reusableObject != null)
      return;
    this._reusableObject = this.gameObject.GetComponent<GameObjectReusable>();
  }

  public void GameStateHasChangedDelegate(object state, EventArgs e)
  {
    // Only Win and GameOver clear the object.
    if ((GameStates) state != GameStates.Win && (GameStates) state != GameStates.GameOver)
      return;
    if (this._reusableObject != null)
      this._reusableObject.Release(false);
    else
      UnityEngine.Object.Destroy(this.gameObject);
  }

  private void Update()
  {
    if (this._destroyTimer < 0.0f)
      return;
    // With a game manager present the timer only advances during Play, so pauses hold it; e.g. a
    // delay of 2 at 0.5 s per frame fires on the fourth playing frame.
    if (GameManager.Exists)
    {
      if (GameManager.Instance.currentGameState == GameStates.Play)
        this._destroyTimer += Time.deltaTime;
    }
    else
      this._destroyTimer += Time.deltaTime;
    if (this._destroyTimer < this._delay)
      return;
    if (this._reusableObject != null)
    {
      this.Stop();
      this._reusableObject.Release(false);
    }
    else
      UnityEngine.Object.Destroy(this.gameObject);
  }

  public void Run()
  {
    this._destroyTimer = 0.0f;
  }

  public void Stop()
  {
    this._destroyTimer = -1f;
  }

  public void OnOwnerDeactivated(object sender, EventArgs e)
  {
    if (this._reusableObject == null)
      return;
    this._reusableObject.Release(false);
  }
}
