/*
 * Base movement for entities. Each Update, while the game is playing or pause updates are allowed
 * and movement is enabled, it checks proximity to a cached target point, turns towards it and
 * translates forward. Reaching the target calls the overridable OnReachedTarget. Having no target
 * raises the onReachedFinish event once. Speed comes from moveSpeed, or from the owner's Speed
 * modifier when moveSpeed is negative. Swarm offsets spread grouped entities sideways and
 * forwards.
 */
using System;
using UnityEngine;
using System.Collections;
using com.fenbenix.td.ai;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;
using com.fenbenix.td.map;
using com.fenbenix.td.affecting.modifiers;

public class MoveComponent : GameEntityComponent, IGameEntityComponent {
    /// <summary>
    /// At or above this speed, the turn rate is doubled in MoveToPoint.
    /// </summary>
    public const float MAX_SPEED_BOUND = 140f;

    /// <summary>
    /// Reach radius; it is compared squared against the squared distance.
    /// </summary>
    public float distanceProximity = 35f;

    public bool calculateProximity;

    public float rotationSmoothness;

    public Vector3 meshOffsetVector;

    /// <summary>
    /// Sideways spacing per swarm rank, and the upper bound of the random offset.
    /// </summary>
    public float swarmOffset = 25f;

    public float swarmForwardRange;

    public bool dontUseRandomOffset;

    protected int _swarmIndex;

    protected float _swarmForwardRandomOffset;

    protected float _randomOffset;
    protected int _randomOffsetSign;

    protected bool _hasReachedFinish;
    protected bool _hasReachedTarget;
    protected bool _isAbleToMove;

    protected Transform _targetTransform;
    protected Vector3 _targetVector3;
    protected Vector3 _directionVector;

    protected float _moveSpeed;

    protected bool _immovable = false;
    public bool Immovable {
        get { return _immovable; }
        set { _immovable = value; }
    }

    /// <summary>
    /// Vector3.zero means no position is stored; onReset only restores or reuses non-zero
    /// positions.
    /// </summary>
    protected Vector3 _currentPosition = Vector3.zero;
    protected Quaternion _lastRotation = Quaternion.identity;
    
    public float slopePercent;
    public Transform slopeTransform;
    public bool slopeOnDeath;

    public bool deactivateOnReachedFinish = true;

    public event EventHandler onReachedFinish;

    public override void Awake() {
        base.Awake();

        _hasReachedFinish = false;
        _hasReachedTarget = false;
    }

    /// <summary>
    /// Re-rolls the random offsets on each reset. The sign is +1 or -1 with roughly equal odds.
    /// </summary>
    protected override void onReset() {
        base.onReset();

        _randomOffset = UnityEngine.Random.Range(0f, swarmOffset);
        _swarmForwardRandomOffset = UnityEngine.Random.Range(0f, swarmForwardRange * 0.5f);
        _randomOffsetSign = UnityEngine.Random.Range(0f, 1f) > 0.5 ? 1 : -1;

        if(_currentPosition != Vector3.zero && null != _targetTransform) {
            GameObjectInfo ownerInfo = Owner.info;
            ownerInfo.transform.LookAt(targetVector3);
        }

        // Immovable entities return to their stored position.
        if(_currentPosition != Vector3.zero && Immovable) {
            GameObjectInfo ownerInfo = Owner.info;
            ownerInfo.transform.position = _currentPosition;
        }

        // A slope without an explicit transform tilts the owner's model.
        if(slopePercent != 0 && slopeTransform == null && Owner != null) {
            slopeTransform = Owner.info.model;
        }

        _hasReachedFinish = false;
        _hasReachedTarget = false;
        // -1 makes MoveToPoint read speed from the Speed modifier.
        _moveSpeed = -1;
    }

    public bool isAbleToMove {
        get { return _isAbleToMove; }
        set { _isAbleToMove = value; }
    }

    /// <summary>
    /// The target point is computed once, with swarm offsets, at assignment, so the value must not
    /// be null. Code that clears the target writes the field directly.
    /// </summary>
    public Transform TargetTransform {
        get { return _targetTransform; }
        set {
            _targetTransform = value;
            _targetVector3 = GetSwarmedTargetPoint(_targetTransform.position); 
        }
    }

    public bool hasReachedFinish {
        get { return _hasReachedFinish; }
        set { _hasReachedFinish = value; }
    }

    public Vector3 currentPosition {
        get { return _currentPosition; }
        set { _currentPosition = value; }
    }

    public float moveSpeed {
        get { return _moveSpeed; }
        set { _moveSpeed = value; }
    }

    /// <summary>
    /// Shifts the entity sideways by ceil(index/2) ranks. Odd indexes go left because a negative
    /// MoveTowards delta moves away, and even indexes go right. Index 3 goes 2×swarmOffset left,
    /// and index 4 goes 2×swarmOffset right. It then shifts forward by a random amount when that
    /// amount is above half the range, and back otherwise.
    /// </summary>
    public int swarmIndex {
        get { return _swarmIndex; }
        set {
            _swarmIndex = value;

            if(_swarmIndex > 0 && null != Owner.info.model) {
                int first = (int)Math.Ceiling(_swarmIndex / 2.0);

                Owner.info.transform.position = Vector3.MoveTowards(Owner.info.transform.position, Owner.info.transform.position + Vector3.right * swarmOffset * first, swarmOffset * (_swarmIndex % 2 == 0 ? 1 : -1) * first);
                _swarmForwardRandomOffset = UnityEngine.Random.Range(0f, swarmForwardRange);

                Owner.info.transform.position = Vector3.MoveTowards(Owner.info.transform.position, Owner.info.transform.position + Vector3.forward * _swarmForwardRandomOffset, _swarmForwardRandomOffset * (_swarmForwardRandomOffset > swarmForwardRange * 0.5f ? 1 : -1));
            }
        }
    }

    public override void Update() {
        base.Update();

        if(GameManager.Instance.currentGameState == GameStates.Play || updateOnPauseState) {
            if(_isAbleToMove) {
                CheckTargetTranformPosition();

                if(_targetTransform != null) {
                    MoveToPoint(targetVector3);
                } else if(!hasReachedFinish) {
                    OnReachedFinish();
                }
            } else {
                // While stopped, the slope tilt is reset only during the death animation, unless
                // tilting on death is enabled.
                if(slopePercent != 0 && !slopeOnDeath && null != slopeTransform) {
                    AnimatorComponent aComp = Owner.LookupComponentByType<AnimatorComponent>();
                    if(null != aComp && aComp.isPlaying && aComp.currentPlaying != null && aComp.currentPlaying.playingAnimationName != null && aComp.currentPlaying.playingAnimationName == AnimationNames.Death) {
                        slopeTransform.localEulerAngles = Vector3.zero;
                    }
                }
            }
        }
    }

    public virtual void StartStopWithDelay(bool start, float delay) {
        if (Owner.info.gameObject.activeSelf)
            StartCoroutine(DelayCoroutine(start, delay));
    }

    public IEnumerator DelayCoroutine(bool start, float delay) {
        yield return new WaitForSeconds(delay);
        isAbleToMove = start;
    }

    /// <summary>
    /// Squared distances avoid a square root. _hasReachedTarget stops the arrival from firing on
    /// every frame.
    /// </summary>
    protected virtual void CheckTargetTranformPosition() {
        if(_targetTransform != null && Owner != null) {
            Vector3 targetPoint = targetVector3;
            Vector3 targetDirection = targetPoint - Owner.info.transform.position + meshOffsetVector;
            float distance = targetDirection.sqrMagnitude;

            if(distance < distanceProximity * distanceProximity && !_hasReachedTarget) {
                OnReachedTarget();
            }
        }
    }

    protected virtual void OnReachedTarget() {
        _hasReachedTarget = true;
        _targetTransform = null;
    }

    protected virtual void OnReachedFinish() {
        _hasReachedFinish = true;
        _targetTransform = null;

        if(null != onReachedFinish) {
            onReachedFinish(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Negative _moveSpeed means the Speed modifier is used, or 0 when there is none.
    /// </summary>
    protected virtual void MoveToPoint(Vector3 pTargetPoint) {
        float moveSpeed = 0;

        if (_moveSpeed < 0)
        {
            ModifierComponent modifierComponent = Owner.LookupComponentByType<ModifierComponent>();
            if (null != modifierComponent && null != modifierComponent.currentModifier &&  modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Speed))
            {
                moveSpeed = modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Speed).modValue;
            }
        }
        else
        {
            moveSpeed = _moveSpeed;
        }

        Quaternion futureRotation = Quaternion.LookRotation(pTargetPoint - Owner.info.transform.position + meshOffsetVector);

        if (moveSpeed >= MAX_SPEED_BOUND)
        {
            // The lerp factor is smoothness×deltaTime, capped at smoothness. For example, 5×0.02
            // gives 0.1 per frame.
            float lerp = Mathf.Min(rotationSmoothness * 2 * Time.deltaTime, rotationSmoothness * 2);
            Owner.info.transform.rotation = Quaternion.Lerp(Owner.info.transform.rotation, futureRotation, lerp);
        }
        else
        {
            float lerp = Mathf.Min(rotationSmoothness * Time.deltaTime, rotationSmoothness);
            Owner.info.transform.rotation = Quaternion.Lerp(Owner.info.transform.rotation, futureRotation, lerp);
        }

        if (null != slopeTransform && slopePercent != 0) {
            
            // Tilt is the angle between the heading and world forward, folded into 0–180, signed
            // by the quaternion's x and scaled by slopePercent/100. For example, 20° at 50% gives
            // 10°.
            Quaternion deltaQuaternion = Quaternion.FromToRotation(Owner.info.transform.forward, Vector3.forward);

            
            Vector3 angles = deltaQuaternion.eulerAngles;
            float angleX = angles.x > 180f ? 360 - deltaQuaternion.eulerAngles.x : deltaQuaternion.eulerAngles.x;
            float direction = deltaQuaternion.x > 0 ? 1 : -1;

            slopeTransform.localEulerAngles = new Vector3(direction * angleX * slopePercent * 0.01f, 0, 0);
        }

	    
        // Movement follows the current facing, so the path curves while the rotation catches up
        // with the target.
        Owner.info.transform.Translate(info.transform.forward * moveSpeed * Time.deltaTime, Space.World);
    }

    /// <summary>
    /// Ranked swarm members get the same lateral and forward pattern as in the swarmIndex setter,
    /// so they keep their spacing at each target. Others get a random jitter along forward and
    /// right that shares one sign.
    /// </summary>
    public Vector3 GetSwarmedTargetPoint(Vector3 pointToSwarm) {

        if(swarmIndex > 0) {
            int first = (int)Math.Ceiling(_swarmIndex / 2.0);
            Vector3 pointToMove = Vector3.MoveTowards(pointToSwarm, pointToSwarm + Vector3.right * swarmOffset * first, swarmOffset * (_swarmIndex % 2 == 0 ? 1 : -1) * first);
            pointToMove = Vector3.MoveTowards(pointToMove, pointToMove + Vector3.forward * _swarmForwardRandomOffset, _swarmForwardRandomOffset * (_swarmForwardRandomOffset > swarmForwardRange * 0.5f ? 1 : -1));
            return pointToMove;
        } else {
            if(null != _targetTransform && !dontUseRandomOffset) {
                Vector3 pointToMove = Vector3.MoveTowards(pointToSwarm, pointToSwarm + Vector3.forward * _randomOffset * _randomOffsetSign, _randomOffset * _randomOffsetSign);
                pointToMove = Vector3.MoveTowards(pointToMove, pointToMove + Vector3.right * _swarmForwardRandomOffset * _randomOffsetSign, _swarmForwardRandomOffset * _randomOffsetSign);
                return pointToMove;
            }
        }

        return pointToSwarm;
    }

    public Vector3 targetVector3 {
        get { return _targetVector3; }
    }
}
