/*
 * A reusable scene object that caches its GameObject, Transform, name and ParticleSystem in Awake
 * and parks itself under a shared FXPoolContainer. Release stops and hides it, then raises
 * BecameUnused. ReusableObjectPool sets that handler while the object is handed out, so the pool
 * takes it back; when isNotPoolable is set, the pool deletes it instead.
 */
using System;
using UnityEngine;
using com.fenbenix.td.utils.pool;

public class GameObjectReusable : MonoBehaviour, IReusable
{
    protected GameObject _gameObject;
    public GameObject cachedGameObject {
        get {
            return _gameObject;
        }
    }
    protected Transform _transform;
    public Transform cachedTransform {
        get {
            return _transform;
        }
    }

    protected string _name;
    public string ObjectName {
        get {
            return _name;
        }
        set {
            _name = value;
        }
    }

	protected Transform _container;
	protected ParticleSystem _particleSystem;

    public ParticleSystem ParticleSystem {
        get {
            return _particleSystem;
        }
    }

    public EventHandler BecameUnused {
        get;
        set;
    }
    
    /// <summary>
    /// Вызывайте, когда хотите высвободить объект пулла
    /// </summary>
    public void Release(bool force = false)
    {
        // Stop(true) and Clear(true) also act on child particle systems, so no leftover particles
        // show when the object is reused.
        if(null != ParticleSystem) {
          ParticleSystem.Stop(true);
          ParticleSystem.Clear( true );
        }
        // force skips reparenting, so the object stays under its current parent but is still
        // hidden and reported.
        if(null != _transform && null != _container && !force) {
			_transform.parent = _container;
			_transform.localPosition = Vector3.zero;
		}
		if(null != _gameObject && _gameObject.activeSelf)
			_gameObject.SetActive(false);
        // Raised last, so the pool receives the object already hidden and parked.
        if (BecameUnused != null)
            BecameUnused(this, EventArgs.Empty);
    }

    // Не пулабельные объекты сразу же удаляются с сцены
    public bool isNotPoolable = false;
    public bool DeleteOnRelease {
        get {
            return isNotPoolable;
        }
    }

    //Объект пулабелен, если на него нет ссылочек
    public bool IsReleasable
    {
        // True only while a pool's handler is attached, that is, between being handed out and
        // being released.
        get { return BecameUnused != null; }
    }

    public void Delete()
    {
        if (_gameObject != null)
            Destroy(_gameObject);
    }

    /// <summary>
    /// В этом методе инициализируем кэшированные значения
    /// </summary>
    void Awake()
    {//Кэшируем значения
   		_gameObject = this.gameObject;
		_transform = this.transform;
		_name = _transform.name; 
		// The first instance to wake creates the shared container at z 5000 and sets doNotDestroy
		// on its BaseMediator; later instances find it by name and reuse it.
		GameObject cont = GameObject.Find("FXPoolContainer");
		if(null == cont) {
			_container = new GameObject("FXPoolContainer").transform;
			_container.position = new Vector3(0.0f,0.0f,5000.0f);
			BaseMediator med = _container.gameObject.AddComponent<BaseMediator>();
			med.doNotDestroy = true;
		}
		else
			_container = cont.transform;
		_transform.parent = _container;
		_particleSystem = GetComponent<ParticleSystem>();
    }
}
