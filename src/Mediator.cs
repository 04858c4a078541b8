/*
 * Collects references to the parts of its own GameObject into a GameObjectInfo during Awake:
 * transform, child transforms, a child named "Model", renderers, rigidbody, mesh, animation,
 * collider, and particle emitters and systems. Most of these fields are filled only while still
 * null, so values set earlier are kept. Activate and Deactivate switch the GameObject on and off.
 * Activate runs only when warmed up, and it can hide the main renderer for a delay through a
 * coroutine. Two helpers search the hierarchy: one down by name, one up by component type.
 */
using System;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.render;
using UnityEngine;

public class Mediator : BaseMediator, IMediatable
{
    /// <summary>
    /// Defaults to true, so Activate works unless a caller sets isWarmedUp to false first.
    /// </summary>
    private bool _isWarmedUp = true;

	private GameObjectInfo _info = new GameObjectInfo();
	/// <summary>
	/// Gates Update and LateUpdate, and is set only by Activate or SetActive.
	/// </summary>
	private bool _isActive = false;
    private GameObject _shadowCaster = null;
    private ParticlesController _particlesController = null;
    public bool delayedRenderer = false;
    /// <summary>
    /// Delay in seconds that Activate waits before showing the renderer, used only when
    /// delayedRenderer is true.
    /// </summary>
    public float delayedRendererTimer = 0.0f;

    public Mediator()
	{
		
	}

    public override void Update()
	{
		if (!isActive)
			return;
	}

	public override void LateUpdate()
	{
		if (!isActive) 
			return;
	}
	
	public override void Awake()
	{
		// The base Awake runs before any references are gathered.
		base.Awake();
		
		if (null == info.gameObject)
		{
			_info.gameObject = gameObject;
		}

		if (null == info.transform)
		{
			_info.transform = transform;
		}

		// GetComponentsInChildren includes the root transform itself, so children holds the root
		// plus all descendants. It is gathered only when there is at least one child.
		if (null == info.children && info.transform.childCount > 0)
		{
			_info.children = info.transform.GetComponentsInChildren<Transform>();
		}

		// Search for "Model" transform
		if (null != info.children)
		{
			// If several transforms are named "Model", the last one found is kept.
			foreach (Transform child in info.children)
			{
				if (child.name == "Model")
				{
					_info.model = child;
				}
			}
		}

		// Search for Renderer component
		if (null == info.renderer)
		{
			if (null != info.model)
			{
				if ((bool)info.model.gameObject.GetComponentInChildren<Renderer>())
				{
					_info.renderer = info.model.gameObject.GetComponentInChildren<Renderer>();
					// Bounds are the renderer's world bounds at Awake time. A SkinnedMeshRenderer
					// found below overwrites them.
					_info.bounds = info.renderer.bounds;
				}
			}
			else if ((bool)gameObject.GetComponentInChildren<Renderer>())
			{
				_info.renderer = gameObject.GetComponentInChildren<Renderer>();
				_info.bounds = info.renderer.bounds;
			}
		}

        if(null != info.model)
        {
            // Unlike the other fields, this is refilled on every Awake without a null check.
            _info.modelRenderers = info.model.GetComponentsInChildren<Renderer>();
        }

		// Search for SkinnedMeshRenderer component
		if (null == info.skinnedRenderer && (bool)info.transform.GetComponentInChildren<SkinnedMeshRenderer>()) 
		{
			_info.skinnedRenderer = info.transform.GetComponentInChildren<SkinnedMeshRenderer>();
			_info.bounds = info.skinnedRenderer.bounds;
		}

		// Search for Rigidbody component
		if (null == info.rigidBody && (bool)gameObject.GetComponent<Rigidbody>())
			_info.rigidBody = gameObject.GetComponent<Rigidbody>();

		// Search for MeshRenderer component
		if (null == info.meshRenderer) 
		{
			if (null != info.model)
			{
				if ((bool)info.model.gameObject.GetComponent<MeshRenderer>())
					_info.meshRenderer = info.model.gameObject.GetComponent<MeshRenderer>();
			}
			else if ((bool)gameObject.GetComponent<MeshRenderer>())
				_info.meshRenderer = GetComponent<MeshRenderer>();
		}

		// Search for MeshFilter component
		if (null == info.mesh && (bool)gameObject.GetComponent<MeshFilter>())
			_info.mesh = GetComponent<MeshFilter>();

		// Search for Animation component
		if (null == info.animation && (bool)info.gameObject.GetComponent<Animation>())
			_info.animation = GetComponent<Animation>();

		// Search for Collider component
		if (null == info.collider && (bool)gameObject.GetComponent<Collider>())
			_info.collider = GetComponent<Collider>();

        if (null == info.particleEmitters && (gameObject.GetComponentsInChildren<ParticleEmitter>()).Length > 0)
        {
            if (null == _particlesController)
            {
                // The controller is created only when emitters exist, so particlesController stays
                // null otherwise. Each emitter is registered under its GameObject's name.
                _particlesController = new ParticlesController();
            }

            _info.particleEmitters = GetComponentsInChildren<ParticleEmitter>();
            foreach (ParticleEmitter particle in info.particleEmitters)
            {
                _particlesController.AddEmitter(particle, particle.name);
            }
        }

        if (null == info.particleSystems && (gameObject.GetComponentsInChildren<ParticleSystem>()).Length > 0)
        {
            _info.particleSystems = GetComponentsInChildren<ParticleSystem>();
        }
	}
	
	public virtual void WarmUp()
	{
	}

	public virtual void Activate()
	{
        // When not warmed up, the call does nothing at all, not even setting the active flag.
        if (_isWarmedUp)
        {
		    _isActive = true;

		    SetActiveAllChildren(true);
		    info.gameObject.SetActive(true);

           if( (null != info.renderer) && delayedRenderer )
            {
                StartCoroutine(ActivateCoroutine(delayedRendererTimer));
            }
        }
	}

    /// <summary>
    /// Hides the renderer at once and shows it again after the delay. For example, a delay of 0.5
    /// makes the object appear half a second after activation.
    /// </summary>
    protected System.Collections.IEnumerator ActivateCoroutine(float delay)
    {
        info.renderer.enabled = false;
        yield return new WaitForSeconds(delay);
        info.renderer.enabled = true;
    }

	public virtual void Deactivate()
	{
		// Turns off the GameObject and any assigned shadow caster.
		SetActiveAllChildren(false);

        if( shadowCaster != null )
        {
            shadowCaster.SetActive(false);
        }
	}

	public void HideAll(bool active)
	{
		info.renderer.enabled = active;
		// Because children includes the root, the root's renderer can be set twice, to the same
		// value.
		foreach (Transform child in info.children)
		{
			if (null != child.GetComponent<Renderer>())
				child.GetComponent<Renderer>().enabled = active;
		}
	}

	public void SetActiveAllChildren(bool active)
	{
		if (null != info.gameObject)
		{
			// Only info.gameObject is toggled, and its descendants follow through Unity's
			// hierarchy activity.
			info.gameObject.SetActive(active);
		}
	}

	public void SetActive(bool value)
	{
		_isActive = value;
	}
	
	public Transform SearchForGameObject(Transform current, string name)
	{
	    // Depth-first, pre-order search that returns the first match, which may be current itself.
	    if (current.name == name)
			return current;
 
	    for (int i = 0; i < current.childCount; i++)
		{
	        Transform t = SearchForGameObject(current.GetChild(i), name);

	        if (t != null)
				return t;
	    }
		
		return null;
	}

	public Component SearchForComponent(Transform current, Type componentType)
	{
		// Walks from current up through its parents and returns the first matching component, or
		// null past the root.
		Component c = current.GetComponent(componentType);
		if (null != c)
		{
			return c;
		}

		if (null != current.parent)
		{
			c = SearchForComponent(current.parent, componentType);
		}

		return c;
	}

	public virtual bool isActive 
	{
		get { return _isActive; }
	}

    public bool isWarmedUp
    {
        get { return _isWarmedUp; }
        set { _isWarmedUp = value; }
    }

	public GameObjectInfo info
	{
		get { return _info; }
		set { _info = value; }
	}

	public GameObject shadowCaster
	{
        get { return _shadowCaster; }
		set { _shadowCaster = value; }
	}

    public ParticlesController particlesController
    {
        get { return _particlesController; }
    }
}
