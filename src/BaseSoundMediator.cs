/*
 * Pooled sound object that plays through a cached AudioSource and parks itself under one shared
 * container. Awake caches the source and moves the object under that container. Release resets the
 * play flags, stops coroutines and the clip, and reparents the object unless forced. It then
 * deactivates the object and raises BecameUnused so a pool can reclaim it.
 */
using System;
using System.Collections;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.utils.pool;

public class BaseSoundMediator : Mediator, IReusable
{
  protected AudioSource _source;
  public AudioSource Source
  {
    get { return _source; }
  }

  private AudioType _audioType = AudioType.SOUND;

  public bool isPausedStart = false;
  public bool isNotPoolable = false;
  public bool isPausable = false;

  private static Transform _container;
  public static Transform Container
  {
    // The container is first looked up by name, so one left by an earlier scene is reused.
    // Otherwise it is created at the origin and marked to survive scene loads.
    get
    {
      if (_container == null)
      {
        GameObject cgo = GameObject.Find("SFXPoolContainer");
        if (null == cgo)
        {
          _container = new GameObject("SFXPoolContainer").transform;
          _container.position = new Vector3(0, 0, 0);
          DontDestroyOnLoad(_container.gameObject);
        }
        else
        {
          _container = cgo.transform;
        }
      }
      return _container;
    }
  }

  public AudioType AudioTypeValue
  {
    get { return _audioType; }
    set { _audioType = value; }
  }

  public override void Awake()
  {
    base.Awake();
    _source = GetComponent<AudioSource>();
    info.transform.parent = Container;
  }

  /// IReusable

  public EventHandler BecameUnused { get; set; }
  public void Release(bool force = false)
  {
    isPausedStart = false;
    isPausable = false;
    _audioType = AudioType.SOUND;

    // This also cancels any pending delayed release started by Release(float), so a direct release
    // is not followed by a second one.
    StopAllCoroutines();
    if (null != Source && null != Source.clip)
    {
      Source.Stop();
      Source.clip = null;
    }
    if (!force)
    {
      info.transform.parent = Container;
    }

    Deactivate();
    if (BecameUnused != null) BecameUnused(this, EventArgs.Empty);
  }

  /// <summary>
  /// Waits delay seconds on this object's coroutine, then releases with force false.
  /// </summary>
  public void Release(float delay)
  {
    StartCoroutine(ReleaseCoroutine(delay));
  }

  public void Delete()
  {
    if (gameObject != null)
    {
      Destroy(gameObject);
    }
  }

  public IEnumerator ReleaseCoroutine(float delay)
  {
    yield return new WaitForSeconds(delay);
    Release();
  }

  public bool DeleteOnRelease
  {
    get { return isNotPoolable; }
  }
  /// <summary>
  /// This is true only while some handler is attached to BecameUnused.
  /// </summary>
  public bool IsReleasable
  {
    get { return BecameUnused != null; }
  }
}
