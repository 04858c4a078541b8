/*
 * Plays named mesh animations on an entity. It wraps the entity's Animation components in
 * MeshAnimation objects and finds a clip by searching all of them for its name. Each play request
 * records the wrapper being waited on, and Update polls that wrapper every frame until it stops,
 * then calls AnimationDone; Update also counts down one pending delayed request. Pause-like game
 * states save the current clip's name and time, and a later Play or Start state replays it from
 * that offset. Optional randomized playback picks a clip from weighted entries and re-arms itself
 * through the finish callback, while GetStateFromSpeed maps a movement speed to a walk, run, stun
 * or fall state and its playback rate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.render;
using com.fenbenix.td.core;
using UnityEngine;
using Random = System.Random;

public class AnimatorComponent : GameEntityComponent
{
	/// <summary>
	/// Movement tuning read only by GetStateFromSpeed: the walk/run switch point lies
	/// switchProportion of the way from walkSpeed to runSpeed, and maxSpeedRange bounds how far
	/// playback speed may move away from 1.
	/// </summary>
	public float              runSpeed;
	public float              walkSpeed;
	public float              switchProportion;
	public float              maxSpeedRange;

	/// <summary>
	/// When true, ResumeAnimation restarts the paused clip at a random offset in [0, 1) seconds
	/// instead of at its saved time.
	/// </summary>
	public  bool              resumeNotRandom   = false;
	
	/// <summary>
	/// When set, Start begins the weighted random playback chain in OnRandomAnimationFinished.
	/// </summary>
	[HideInInspector]
	public  bool              randomize;
	/// <summary>
	/// Weighted entries for random playback; percent is scaled by 0.01 before it is compared to a
	/// random value, so 25 acts as 0.25.
	/// </summary>
	[HideInInspector]
	public  RandomAnimationObject[]  animationProbabilities;

	/// <summary>
	/// The wrapper that Update polls; every successful play sets it, and it is released once that
	/// wrapper's animation stops.
	/// </summary>
	protected bool            _waitAnimationDone;
	protected MeshAnimation   _waitAnimation;

	/// <summary>
	/// Set of wrappers; AddAnimation checks Contains first, so duplicate detection depends on
	/// MeshAnimation's equality.
	/// </summary>
	private HashSet<MeshAnimation>	_animations  = new HashSet<MeshAnimation>();
	private string            _animationName    = null;

	/// <summary>
	/// A single pending delayed request; a negative time means none is pending, and isPlaying
	/// reports true while one is.
	/// </summary>
	protected string		_delayedAnimationName		= null;
	protected float			_delayedAnimationTime		= -1f;
	protected float			_delayedAnimationTimer		= 0f;

	/// <summary>
	/// Filled by PauseAnimation; a non-null name is what makes a return to Play or Start call
	/// ResumeAnimation.
	/// </summary>
	private string			_pausedAnimation		= null;
	public string			PausedAnimation			{ get { return _pausedAnimation; } set { _pausedAnimation = value; } }
	private float			_pausedAnimationTime	= 0;
	
	private float _etalonSpeed;

	public override void Awake()
	{
		base.Awake();

		// Without a GameEntity on the same object, the component runs on its own and initializes
		// through onAdd right away instead of waiting for Register.
		if (null == info.gameObject.GetComponent<GameEntity>())
		{
			stayAlone = true;
		}

		if (stayAlone)
		{
			onAdd();
		}
	}
	
	public override void Start()
	{
		base.Start();
		
		if (randomize)
		{
			OnRandomAnimationFinished();
		}
	}

	protected override void onAdd()
	{
		base.onAdd();
		
		Animation[] anims;
		
		// Standalone components take Animation components only from their own object; owned ones
		// search the owner's whole hierarchy, with the owner's own object as a fallback when
		// nothing is found.
		if (stayAlone)
		{
			anims = info.gameObject.GetComponents<Animation>();
		}
		else
		{
			anims = Owner.info.gameObject.GetComponentsInChildren<Animation>();
		}

		if (anims.Length > 0)
		{
			AddAnimations(anims);
		}
		else
		{
			anims = Owner.info.gameObject.GetComponents<Animation>();
			if (anims.Length > 0)
			{
				AddAnimations(anims);
			}
		}
	}
	
	public void SetCullType(AnimationCullingType cullingType)
	{
		foreach(var anim in _animations)
		{
			anim.animation.cullingType = cullingType;
		}
	}

	protected override void onReset()
	{
		base.onReset();
		
		_pausedAnimation = null;
		_pausedAnimationTime = 0;
	}

	public override void GameStateHasChangedDelegate(System.Object state, EventArgs e)
	{
		if (!Owner.info.gameObject.activeSelf)
		{
			return;
		}
		
		// Pause, Debug and mode negotiation freeze the current clip, except spawn and death clips
		// or when updateOnPauseState keeps playback running.
		if (state.Equals(GameStates.Pause) || state.Equals(GameStates.Debug) || state.Equals(GameStates.GameModeNegotiation))
		{
			if (currentPlaying != null
				&& !String.IsNullOrEmpty(currentPlaying.playingAnimationName)
				&& currentPlaying.playingAnimationName != AnimationNames.Spawn
				&& currentPlaying.playingAnimationName != AnimationNames.Death && !updateOnPauseState)
			{
				PauseAnimation();
			}
		}
		else if (state.Equals(GameStates.Lose))
		{
			// Losing stops everything except death and despawn clips, and no resume point is
			// saved.
			if (currentPlaying != null
				&& !String.IsNullOrEmpty(currentPlaying.playingAnimationName)
				&& currentPlaying.playingAnimationName != AnimationNames.Death
				&& currentPlaying.playingAnimationName != AnimationNames.Despawn)
			{
				StopAnimations();
			}
		}
		else if (state.Equals(GameStates.Play) || state.Equals(GameStates.Start))
		{
			if (_pausedAnimation != null)
			{
				ResumeAnimation();
			}
		}
	}

	public void PauseAnimation()
	{
		if (currentPlaying == null)
		{
			return;
		}
		
		_pausedAnimation		= currentPlaying.playingAnimationName;
		// The time is read from the clip's state before StopAnimations runs; reversing these steps
		// would lose the position.
		_pausedAnimationTime	= ((AnimationState)currentPlaying.animationStates[_pausedAnimation]).time;

		StopAnimations();
	}

	public void AddAnimations(Animation[] animations)
	{
		foreach (var anim in animations)
		{
			AddAnimation(anim);
		}
	}

	public void AddAnimation(Animation animation)
	{
		// Animations with no clips are skipped silently; a duplicate only logs a warning.
		if (animation.GetClipCount() > 0)
		{
			MeshAnimation mAnim = new MeshAnimation(animation);

			if (!_animations.Contains(mAnim))
			{
				_animations.Add(mAnim);
			}
			else
			{
				Logger.LogWarning("WARNING: Animation  " + animation + " is already in the list");
			}
		}
	}

	public void PlayAnimation(string name)
	{
		// Any pending delayed request is cancelled first, even when the object is inactive or the
		// name is unknown, in which case nothing plays.
		_delayedAnimationTime = -1f;
		_delayedAnimationName = string.Empty;
		
		if (info.gameObject.activeSelf)
		{
			MeshAnimation meshAnimation = this[name];
			if (meshAnimation != null)
			{
				_animationName = name;
				_waitAnimationDone = true;
				_waitAnimation = meshAnimation;
				meshAnimation.Play(name);
			}
		}
	}
	
	public void PlayAnimation(string name, bool wrapper)
	{
		_delayedAnimationTime = -1f;
		_delayedAnimationName = string.Empty;
		
		if (info.gameObject.activeSelf)
		{
			MeshAnimation meshAnimation = this[name];
			if (meshAnimation != null)
			{
				_animationName = name;
				_waitAnimationDone = true;
				_waitAnimation = meshAnimation;
				
				// When wrapper is false the wait bookkeeping is updated but nothing starts. When
				// true, a looping clip that is already playing is left running, and a non-looping
				// clip is stopped and replayed from its start.
				if (wrapper)
				{
					if (meshAnimation.animation.GetClip(name).wrapMode == WrapMode.Loop)
					{
						if (!meshAnimation.animation.IsPlaying(name))
						{
							meshAnimation.Play(name);
						}
					}
					else
					{
						meshAnimation.Stop(name);
						meshAnimation.Play(name);
					}
				}
			}
		}
	}
	
	public void PlayAnimationWithOffset(string name, float offset)
	{
		MeshAnimation meshAnimation = this[name];
		if (meshAnimation != null)
		{
			// The state's time is set before PlayAnimation; PlayAnimation is still called when no
			// wrapper has the name, and then does nothing.
			meshAnimation.animation[name].time = offset;
		}
		
		PlayAnimation(name);
	}

	public void PlayAnimationWithDelay(string name, float delay)
	{
		// Only one delayed request is kept, so a new call replaces the pending one and restarts
		// the timer; a delay of 0 fires on the next Update.
		_delayedAnimationName = name;
		_delayedAnimationTime = delay;
		_delayedAnimationTimer = 0f;
	}

	/// <summary>
	/// Coroutine alternative that waits scaled seconds; unlike PlayAnimationWithDelay it does not
	/// show in isPlaying and StopAnimations does not cancel it.
	/// </summary>
	public IEnumerator DelayCoroutine(string name, float delay)
	{
		yield return new WaitForSeconds(delay);
		PlayAnimation(name);
	}
	
	public void StopAnimation(string name)
	{
		MeshAnimation meshAnimation = this[name];
		if (meshAnimation != null)
		{
			meshAnimation.Stop(name);
		}
	}

	public void StopAnimations()
	{
		// Stops only the first wrapper that reports playing, then cancels any delayed request.
		if (currentPlaying != null)
		{
			currentPlaying.StopAll();
		}

		_delayedAnimationTime = -1f;
		_delayedAnimationName = string.Empty;
	}
	
	public void ResumeAnimation()
	{
		// An inactive owner blocks resuming, except for death and despawn clips; a dead enemy
		// never resumes.
		if (Owner != null && !Owner.isActive && _pausedAnimation != AnimationNames.Death && _pausedAnimation != AnimationNames.Despawn)
		{
			return;
		}
		
		if (Owner is BaseEnemyEntity && !((BaseEnemyEntity)Owner).isAlive)
		{
			return;
		}
		
		if (_pausedAnimation != null)
		{
			if (!resumeNotRandom)
			{
				PlayAnimationWithOffset(_pausedAnimation, _pausedAnimationTime);
			}
			else
			{
				PlayAnimationWithOffset(_pausedAnimation, (float)new System.Random().NextDouble());
			}

			// The pause point is consumed so that a later state change does not replay it.
			_pausedAnimationTime = 0;
			_pausedAnimation = null;
		}
	}

	public void CrossFadeAnimation(string animationName)
	{
		// With nothing playing this falls back to a plain play. If the requested clip is already
		// current, it restarts from scratch instead of fading into itself.
		if (currentPlaying != null)
		{
			if (info.gameObject.activeSelf)
			{
				MeshAnimation anim = this[animationName];
				if (anim != null)
				{
					if (currentPlaying.playingAnimationName != animationName)
					{
						anim.CrossFade(animationName);
						_animationName = animationName;
						_waitAnimationDone = true;
						_waitAnimation = anim;
					}
					else
					{
						_delayedAnimationTime = -1f;
						_delayedAnimationName = string.Empty;
						StopAnimations();
						PlayAnimation(animationName);
					}
				}
			}
		}
		else
		{
			PlayAnimation(animationName);
		}
	}

	public bool HasAnimation(string animationName)
	{
		if (GetAnimation(animationName) != null)
		{
			return true;
		}
		
		return false;
	}

	public MeshAnimation GetAnimation(string name)
	{
		foreach (var meshAnimation in _animations)
		{
			// Returns the first wrapper whose states contain the name; HashSet iteration order is
			// not defined, so a name shared by several wrappers has no fixed winner.
			if (meshAnimation.animationStates.ContainsKey(name))
			{
				return meshAnimation;
			}
		}
		
		return null;
	}
	
	public void RemoveAnimation(string animationName)
	{
		MeshAnimation meshAnimation = null;

		// Keeps the last match and removes that whole wrapper, together with every other clip it
		// holds.
		foreach (var anim in _animations)
		{
			if (anim.animationStates.ContainsKey(animationName))
			{
				meshAnimation = anim;
			}
		}

		if (meshAnimation != null)
		{
			_animations.Remove(meshAnimation);
		}
	}

	public void SetAnimationSpeed(string animationName, float speed)
	{
		MeshAnimation meshAnimation = this[animationName];
		if (meshAnimation != null)
		{
			meshAnimation.SetSpeed(animationName, speed);
		}
	}

	public override void Update()
	{
		// The countdown runs before the wait check, so a delayed play can start its wait in the
		// same frame; a delay of 0.5 with 0.2 s frames fires on the third frame, when the timer
		// reaches 0.6.
		if (_delayedAnimationTime >= 0)
		{
			_delayedAnimationTimer += Time.deltaTime;

			if (_delayedAnimationTimer >= _delayedAnimationTime)
			{
				_delayedAnimationTime = -1f;
				PlayAnimation(_delayedAnimationName);

				_delayedAnimationName = string.Empty;
			}
		}

		if (!_waitAnimationDone || _waitAnimation == null)
		{ 
			return; 
		}

		base.Update();

		if (_waitAnimation.animation.isPlaying)
		{
			return;
		}

		// The flag is cleared before AnimationDone, so a play started as a result of AnimationDone
		// keeps its own wait state.
		_waitAnimationDone = false;
		_waitAnimation.AnimationDone(_animationName);
	}

	public IEnumerator WhilePlaying(MeshAnimation meshAnimation)
	{
		// Waits at least one frame, then reports completion with the most recently recorded clip
		// name, which may have changed in the meantime.
		do
		{
			yield return null;
		}
		while (meshAnimation.animation.isPlaying);
		
		meshAnimation.AnimationDone(_animationName);
	}

	public AnimationStates GetStateFromSpeed(float currentSpeed)
	{
		AnimationStates state;
		// With walkSpeed 2, runSpeed 6 and switchProportion 0.5, switchSpeed is 4 and both ranges
		// are 4. A speed of 5 gives Run at 5/4 = 1.25, and a speed of 3 gives Walk at 3/2 = 1.5;
		// with maxSpeedRange 0.2 both clamp to 1.2.
		float switchSpeed = walkSpeed + (runSpeed - walkSpeed) * switchProportion;
		float animationSpeed = 1f;
		float runRange = (runSpeed - switchSpeed) * 2f;
		float walkRange = (switchSpeed - walkSpeed) * 2f;

		if (currentSpeed > switchSpeed)
		{
			state = AnimationStates.Run;
			if (runRange != 0f)
			{
				animationSpeed = Mathf.Clamp(currentSpeed / runRange, 1f - maxSpeedRange, 1f + maxSpeedRange);
			}
		}
		else
		{
			state = AnimationStates.Walk;
			if (walkRange != 0f)
			{
				animationSpeed = Mathf.Clamp(currentSpeed / walkSpeed, 1f - maxSpeedRange, 1f + maxSpeedRange);
			}
		}

		// Zero speed becomes Stun and negative speed becomes Fall; a playback rate is applied only
		// for positive speeds.
		if (currentSpeed == 0f)
		{
			state = AnimationStates.Stun;
		}
		else if (currentSpeed < 0f)
		{
			state = AnimationStates.Fall;
		}
		else
		{
			SetAnimationSpeed(GetAnimationFromState(state), animationSpeed);
		}

		return state;
	}

	public string GetAnimationFromState(AnimationStates currentState)
	{
		// States that are not listed map to AnimationNames.None.
		string animationName = AnimationNames.None;

		switch (currentState)
		{
			case AnimationStates.Run:
				animationName = AnimationNames.Run;
				break;
			case AnimationStates.Walk:
				animationName = AnimationNames.Walk;
				break;
			case AnimationStates.Stun:
				animationName = AnimationNames.Stun;
				break;
			case AnimationStates.Fall:
				animationName = AnimationNames.Fall;
				break;
			case AnimationStates.Idle:
				animationName = AnimationNames.Idle;
				break;
			case AnimationStates.Death:
				animationName = AnimationNames.Death;
				break;
		}

		return animationName;
	}
	
	public MeshAnimation currentPlaying
	{
		get
		{
			// Recomputed on every access by scanning the set; it returns the first playing wrapper
			// in iteration order.
			foreach (MeshAnimation animation in _animations)
			{
				if (animation != null && animation.isPlaying)
				{
						return animation;
				}
			}
			
			return null;
		}
	}
	
	public int animationsCount
	{
		get { return _animations.Count; }
	}
	
	public bool isPlaying
	{
		get 
		{
			if (_delayedAnimationTime >= 0)
			{
				return true;
			}
			
			return !(null == currentPlaying); 
		}
	}

	public MeshAnimation this[string name]
	{
		get { return GetAnimation(name); }
	}

	private RandomAnimationObject GetRandomAnimationobject(string animName)
	{
		if (animationProbabilities != null)
		{
			foreach(var animObject in animationProbabilities)
			{
				if(animObject.animName == animName)
				{
					return animObject;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Clears every wrapper's finish callbacks, draws r in [0, 1) and keeps the entries with
	/// percent * 0.01 &gt; r. With percents 30 and 80 and r 0.5, only the 80 entry qualifies; if
	/// none qualify, the last entry of the full sorted list is used. Sort order comes from
	/// RandomAnimationObject's comparison. The pick plays only if the clip exists and its percent
	/// is positive, and it registers this method for that clip's finish so the chain continues.
	/// </summary>
	private void OnRandomAnimationFinished()
	{
		if (randomize)
		{
			foreach (MeshAnimation anim in _animations)
			{
				anim.onAnimationDidFinish.Clear();
			}
			
			if (animationProbabilities != null)
			{
				Random random = new Random();
				float randomValue = (float)random.NextDouble();
				string animNameToPlay = string.Empty;

				List<RandomAnimationObject> arrayToSort = new List<RandomAnimationObject>();
				foreach (var animObject in animationProbabilities)
				{
					if (randomValue < animObject.percent * 0.01f)
					{
						arrayToSort.Add(animObject);
					}
				}

				if (arrayToSort.Count > 0)
				{
					arrayToSort.Sort();
					animNameToPlay = arrayToSort[0].animName;
				}
				else
				{
					arrayToSort = new List<RandomAnimationObject>(animationProbabilities);
					arrayToSort.Sort();
					animNameToPlay = arrayToSort[arrayToSort.Count-1].animName;
				}
				
				if (!String.IsNullOrEmpty(animNameToPlay))
				{
					MeshAnimation anim = GetAnimation(animNameToPlay); 
					RandomAnimationObject animobject = GetRandomAnimationobject(animNameToPlay);

					if (anim != null && animobject != null && animobject.percent > 0.0f)
					{
						anim.onAnimationDidFinish.Add(animNameToPlay, OnRandomAnimationFinished);
						PlayAnimation(animNameToPlay);
					}
				}
			}
		}
	}
}
