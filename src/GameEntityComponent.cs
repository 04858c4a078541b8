/*
 * Base class for components attached to a game entity. Register stores an owner and name,
 * instantiates componentPrefab once under prefabContainer or the owner's transform, then runs the
 * onAdd hook; Unregister calls onRemove and detaches. Subclasses override onAdd, onRemove, onReset
 * and the game-state delegates.
 */
using System;
using com.fenbenix.td.entities;
using com.fenbenix.td.utils;
using com.fenbenix.td.core;
using JsonFx.Json;
using UnityEngine;

public class GameEntityComponent : Mediator, IGameEntityComponent
{
	public GameObject	componentPrefab;
	public GameObject	prefabContainer;
	public bool			updateOnPauseState		= false;
	public bool			stayAlone				= false;
	
	protected GameObject _componentGameObject;

	public virtual void AwakeComponent()
	{
	}
	
	public virtual void UpdateComponent()
	{
	}
	
	public virtual void LateUpdateComponent()
	{
	}

	#region IGameEntityComponent

	public void Register(IGameEntity owner, string name)
	{
		// Registering twice is ignored, so onAdd runs only once per registration.
		if (IsRegistered)
		{
			return;
		}

		if (null != componentPrefab && null == _componentGameObject)
		{
			_componentGameObject = (GameObject)GameObject.Instantiate(componentPrefab, Vector3.zero, Quaternion.identity);
			if (null != prefabContainer)
			{
				_componentGameObject.transform.parent = prefabContainer.transform;
			}
			else
			{
				_componentGameObject.transform.parent = owner.info.transform;
			}
			// The instance is placed at its parent's origin after parenting.
			_componentGameObject.transform.localPosition = Vector3.zero;
		}

		_name = name;
		_owner = owner;

		// onAdd runs before the flag is set, so IsRegistered is still false inside onAdd.
		onAdd();

		_isRegistered = true;
	}

	public void Unregister()
	{
		// Unregistering twice throws. The flag is cleared before onRemove, but the owner and name
		// are still set while onRemove runs.
		if (!IsRegistered)
			throw new InvalidOperationException("Trying to unregister an unregistered component!");

		_isRegistered = false;

		onRemove();

		_owner = null;
		_name = null;
	}
	
	public void Reset()
	{
		onReset();
	}

	protected virtual void onAdd()
	{
	}

	protected virtual void onRemove()
	{
	}

	protected virtual void onReset()
	{
	}

	#region dispatching to the game manager

	public virtual void GameStateHasChangedDelegate(System.Object state, EventArgs e)
	{
	}

	public virtual void GamePlayStateHasChangedDelegate(System.Object state, EventArgs e)
	{
	}

	#endregion

	#endregion

	#region properties

	private string _name;
	public IGameEntity Owner
	{
		get { return _owner; }
		set { _owner = value; }
	} private IGameEntity _owner;

	public string Name
	{
		get { return _name; }
		set { _name = value; }
	}

	public bool IsRegistered
	{
		get { return _isRegistered; }
		set { _isRegistered = value; }
	} private bool _isRegistered = false;
	
	public GameObject componentGameObject
	{
		get { return _componentGameObject; }
	}
	
	#endregion
}
