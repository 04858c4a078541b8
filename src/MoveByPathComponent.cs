/*
 * Moves an entity along the map's waypoint graph toward an ordered list of checkpoint nodes, on
 * top of MoveComponent's target-following movement. InitPath sets the checkpoints, the target
 * checkpoint index and the vector node, which is the step chain toward the target checkpoint taken
 * from the path manager. onReset then places and orients the owner. Each time the base class
 * reports a reached target, OnReachedTarget advances one step through GetNextNode and applies tile
 * effects: lives taken from the game's modifier and Prime values exchanged with Prime tiles. The
 * look-ahead queries run GetNextNode on copies of the path state, so the live state is left
 * untouched.
 */
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.ai;
using com.fenbenix.td.map;
using UnityEngine;

public class MoveByPathComponent : MoveComponent
{
    /// <summary>
    /// Node the entity is tied to; tile effects in OnReachedTarget are read from its
    /// ModifierComponent.
    /// </summary>
    private Node<MapWaypointEntity> _currentNode;
    /// <summary>
    /// Position in the step chain toward the target checkpoint; null means the entity has no
    /// further steps to take.
    /// </summary>
    private VectorNode<MapWaypointEntity> _currentVectorNode;

    private Node<MapWaypointEntity>[] _checkpointNodes;
    /// <summary>
    /// Index into _checkpointNodes of the checkpoint the current chain leads to.
    /// </summary>
    private int _targetCheckpointIndex;
    public bool checkTime = false;

    public MoveByPathComponent() : base() { }

    public Node<MapWaypointEntity> CurrentNode { get { return _currentNode; } }
    public VectorNode<MapWaypointEntity> CurrentVectorNode { get { return _currentVectorNode; } }

    public Node<MapWaypointEntity>[] CheckpointNodes { get { return _checkpointNodes; } }
    public int TargetCheckpointIndex { get { return _targetCheckpointIndex; } }

    public override void Awake()
    {
        base.Awake();
    }

    /// <summary>
    /// Turns ordered paths into checkpoint nodes and remaps orderedPathsIndex from a path index to
    /// a checkpoint index by finding the node of that path's destination tile among the
    /// checkpoints.
    /// </summary>
    public void InitPath(PathSL[] orderedPaths, int orderedPathsIndex, Node<MapWaypointEntity> currentNode)
    {
        Node<MapWaypointEntity>[] checkpointNodes = MapManager.Instance.PathManager.OrderedPathsToCheckpoints(orderedPaths);
        
        // если нашелся checkpoint с таким же индексом, то возьмем именно его
        if (checkpointNodes.Length <= 1)
            orderedPathsIndex = 0;
        else if (orderedPathsIndex > 0)
        {
            var node = MapManager.Instance.PathManager.GetPathNodeByKey(orderedPaths[orderedPathsIndex].toTile);
            orderedPathsIndex = System.Array.IndexOf(checkpointNodes, node);
        }
        
        InitPath(checkpointNodes, orderedPathsIndex, currentNode);
    }

    /// <summary>
    /// Sets up a stationary entity at the named tile: with an empty checkpoint array, the overload
    /// below keeps the node and builds no chain.
    /// </summary>
    public void InitPath(string tileName)
    {
        Node<MapWaypointEntity>[] checkpointNodes = new Node<MapWaypointEntity>[0];
        int orderedPathsIndex = 0;
        Node<MapWaypointEntity> currentNode = MapManager.Instance.PathManager.GetPathNodeByKey(tileName);
        InitPath(checkpointNodes, orderedPathsIndex, currentNode);
    }

    /// <summary>
    /// Three cases follow from the checkpoint count. Zero keeps the given node, and one snaps the
    /// entity to that checkpoint; both leave no chain, so onReset marks the node occupied and the
    /// movement finished. Two or more build a chain toward a target checkpoint.
    /// </summary>
    public void InitPath(Node<MapWaypointEntity>[] checkpointNodes, int targetCheckpointIndex, Node<MapWaypointEntity> currentNode)
    {
        _checkpointNodes = checkpointNodes;

        if (_checkpointNodes.Length == 0) // путь не существует
        {
            _currentNode = currentNode;
            _targetCheckpointIndex = 0;
            _currentVectorNode = null;
        }
        else if (_checkpointNodes.Length == 1) // равен нулю, если checkpoint = выход
        {
            _currentNode = _checkpointNodes[0];
            _targetCheckpointIndex = 0;
            _currentVectorNode = null;
        }
        else
        {
            // обработка первого запуска
            if (currentNode == null)
            {
                // With no starting node, the entity starts at the checkpoint just before its
                // target, e.g. target 3 starts at checkpoint 2, and index 0 is bumped to 1 so the
                // target is never the start itself.
                if (targetCheckpointIndex == 0)
                {
                    _currentNode = _checkpointNodes[0];
                    _targetCheckpointIndex = 1;
                }
                else
                {
                    _targetCheckpointIndex = targetCheckpointIndex;
                    _currentNode = _checkpointNodes[_targetCheckpointIndex - 1];
                }
            }
            else
            {
                _currentNode = currentNode;
                _targetCheckpointIndex = targetCheckpointIndex;
            }

            // The chain leads from the current node to the target checkpoint, so the target index
            // must be below the checkpoint count here.
            _currentVectorNode = MapManager.Instance.PathManager.GetVectorNode(_currentNode, _checkpointNodes[_targetCheckpointIndex]);
        }
    }

    protected override void onReset()
    {
        base.onReset();

        if (null != _currentNode)
        {
            GameObjectInfo info = _currentNode.Value.info;
            // The proximity is the node mesh's half width on x scaled by the node's x scale, e.g.
            // extents 0.5 at scale 2 gives 1.
            if (calculateProximity)
            {
                distanceProximity = info.mesh.mesh.bounds.extents.x * info.transform.localScale.x;
            }

            // A zero position is taken as an entity that was never placed, so it is moved onto its
            // node; the replan in OnReachedTarget sets currentPosition first to avoid this jump.
            if (_currentPosition == Vector3.zero)
            {
                GameObjectInfo oinfo = Owner.info;
                oinfo.transform.position = info.transform.position;
            }
        }

        // Without a chain the entity stays where it is, so it claims the node and counts as
        // finished at once.
        if (null == _currentVectorNode && null != _currentNode)
        {
            _currentNode.Value.occupiedBy = Owner;
            _currentNode.Value.occupied = true;
            _hasReachedFinish = true;
        }

        _hasReachedTarget = false;

        // check and init node
        if (null != _currentVectorNode && _currentVectorNode.NextVector == null)
        {
            // A chain already at the end of its segment has no next step to aim at, so it is
            // advanced first, possibly into the next checkpoint's chain.
            CalcNextVectorNode();
        }

        if (null != _currentVectorNode && _currentVectorNode.NextVector != null)
        {
            // The owner aims at the node of the next step and turns to face it before it starts to
            // move.
            TargetTransform = _currentVectorNode.NextVector.Node.Value.info.transform;
            Owner.info.transform.LookAt(targetVector3);
        }
    }

    /// <summary>
    /// Advances one step per reached target. It then applies the current node's modifier effects,
    /// and it ends the movement if no target is left.
    /// </summary>
    protected override void OnReachedTarget()
    {
        base.OnReachedTarget();

        if (_currentVectorNode != null)
        {
            CalcNextVectorNode();
            if (_currentVectorNode != null)
            {
                TargetTransform = _currentVectorNode.NextVector.Node.Value.info.transform;
                _hasReachedTarget = false;
            }
            else
            {
                // Clearing the target makes the check at the end of this method raise the finish.
                _targetTransform = null;
            }
        }

        if (_currentNode != null)
        {
            ModifierComponent node;

            node = _currentNode.Value.LookupComponentByType<ModifierComponent>();

            // This case holds only when the path has run out, so an enemy costs lives once, at its
            // final node, from the lives field of the game's modifier component.
            if (Owner is BaseEnemyEntity && node.currentModifier.HasModifierField(ModifierFieldTypes.Lives) && _currentVectorNode == null)
            {
                //current lives value amount 
                if (null != MapManager.Instance.map.primeTile)
                {
                    // On maps with a Prime tile, only enemies carrying Prime cost lives, one per
                    // captured Prime. For example, with 5 captured and 3 lives left, the field
                    // holds -3.
                    if (((BaseEnemyEntity)Owner).isCarryingPrime)
                    {
                        Modifier modifier = node.currentModifier.DeepCopy();
                        ModifierField field = modifier.GetFieldByType(ModifierFieldTypes.Lives);

                        if (null != field)
                        {
                            // The lives lost are capped at the player's remaining lives. In the
                            // capped case the stored value is negated like the uncapped one.
                            if (((BaseEnemyEntity)Owner).CapturedPrimeCount > GameManager.Instance.modifierComponent.currentModifier.fields[ModifierFieldTypes.Lives].modValue)
                            {
                                field.modValue = -GameManager.Instance.modifierComponent.currentModifier.fields[ModifierFieldTypes.Lives].modValue;
                            }
                            else
                            {
                                field.modValue = -((BaseEnemyEntity)Owner).CapturedPrimeCount;
                            }
                        }
                        // Passing false for withReplace adds the field to the game's modifier, so
                        // the negative value lowers its lives and no replacement takes place.
                        GameManager.Instance.modifierComponent.ApplyModifier(modifier, false);
                    }
                }
                else
                {
                    // Without a Prime tile, the enemy's own lives field is used, with its
                    // magnitude capped at the lives left. If the enemy has no such field, the
                    // node's whole modifier is applied instead.
                    Modifier modifier = ((BaseEnemyEntity)Owner).modifierComponent.currentModifier.DeepCopyExcludeAllExceptOne(ModifierFieldTypes.Lives);
                    if (null != modifier && modifier.HasModifierField(ModifierFieldTypes.Lives))
                    {
                        if (modifier.HasModifierField(ModifierFieldTypes.Lives) && Mathf.Abs(modifier.GetFieldByType(ModifierFieldTypes.Lives).modValue) > GameManager.Instance.modifierComponent.currentModifier.fields[ModifierFieldTypes.Lives].modValue)
                        {
                            modifier.GetFieldByType(ModifierFieldTypes.Lives).modValue = -GameManager.Instance.modifierComponent.currentModifier.fields[ModifierFieldTypes.Lives].modValue;
                        }

                        GameManager.Instance.modifierComponent.ApplyModifier(modifier, false);
                    }
                    else
                        GameManager.Instance.modifierComponent.ApplyModifier(node.currentModifier, false);
                }

                // While the player still has lives, the enemy is queued for removal and stops
                // moving.
                if (GameManager.Instance.modifierComponent.currentModifier.fields[ModifierFieldTypes.Lives].modValue > 0)
                {
                    ((BaseEnemyEntity)Owner).AddToKillList();
                    _isAbleToMove = false;
                }
            }

            if (node.currentModifier.HasModifierField(ModifierFieldTypes.Prime) && Owner.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Prime))
            {
                // ApplyModifier shows field notifications only when the applied modifier has a
                // parentComponent with an Owner, so the owner's modifier gets one before it is
                // applied to the node.
                if (null == Owner.modifierComponent.currentModifier.parentComponent)
                {
                    Owner.modifierComponent.currentModifier.parentComponent = Owner.modifierComponent;
                }

                // A free Prime entity reaching the node adds its Prime value to the node.
                if (Owner is PrimeEntity && !((PrimeEntity)Owner).IsOwned)
                {
                    node.ApplyModifier(Owner.modifierComponent.currentModifier, false);
                }

                if (Owner is BaseEnemyEntity && ((BaseEnemyEntity)Owner).isAbleToCapturePrime)
                {
                    float ownerPrimeValue = Owner.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Prime).modValue;
                    float nodePrimeValue = node.currentModifier.GetFieldByType(ModifierFieldTypes.Prime).modValue;

                    // The owner's Prime is clamped so the node can't be taken below zero. For
                    // example, a node holding 2 and an owner holding -5 set the owner to -2, and
                    // applying it then leaves the node at 0.
                    if (Mathf.Abs(ownerPrimeValue) >= Mathf.Abs(nodePrimeValue))
                    {
                        Owner.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Prime).modValue = -nodePrimeValue;
                    }

                    node.ApplyModifier(Owner.modifierComponent.currentModifier, false);

                    // Once the node's Prime is empty and the target isn't the last checkpoint, the
                    // path is rebuilt from this node straight to the last checkpoint. The current
                    // position is saved first, so the reset doesn't snap the owner back onto the
                    // node.
                    if (node.currentModifier.GetFieldByType(ModifierFieldTypes.Prime).modValue == 0 && TargetCheckpointIndex < CheckpointNodes.Length - 1)
                    {
                        currentPosition = base.transform.position;

                        InitPath(CheckpointNodes, CheckpointNodes.Length - 1, _currentNode);
                        Reset();
                        isAbleToMove = true;
                    }
                }
            }
        }

        // The target is null only when no step was left, so this raises the finish once for each
        // final reach.
        if (null == _targetTransform)
        {
            _hasReachedFinish = true;
            OnReachedFinish();

            if (deactivateOnReachedFinish)
            {
                Owner.Deactivate();
            }
        }
    }

    /// <summary>
    /// An entity without a chain has nowhere to go, so start and stop requests are ignored.
    /// </summary>
    public override void StartStopWithDelay(bool start, float delay)
    {
        if (null != _currentVectorNode)
            base.StartStopWithDelay(start, delay);
    }

    private VectorNode<MapWaypointEntity> CalcNextVectorNode()
    {
        _currentNode = GetNextNode(ref _targetCheckpointIndex, ref _currentVectorNode);
        return _currentVectorNode;
    }

    /// <summary>
    /// Returns the steps left in the current chain, 0 once the chain is gone, and the largest int
    /// when there are no checkpoints at all.
    /// </summary>
    public int NodesCountToCheckpoint()
    {
        if (_checkpointNodes.Length < 1)
            return int.MaxValue;
        return _currentVectorNode != null ? _currentVectorNode.NodesCount : 0;
    }

    /// <summary>
    /// Works on the references it is given, so callers can pass either the live fields or copies.
    /// It returns null when there is no chain left.
    /// </summary>
    private Node<MapWaypointEntity> GetNextNode(ref int targetCheckpointIndex, ref VectorNode<MapWaypointEntity> currentVectorNode)
    {
        Node<MapWaypointEntity> node = null;

        if (null == currentVectorNode)
        {
            return node;
        }

        // Moves the chain one step forward unless it is already at its last step.
        currentVectorNode = (currentVectorNode.NextVector != null) ? currentVectorNode.NextVector : currentVectorNode;

        if (null == currentVectorNode.NextVector)
        {
            node = currentVectorNode.Node;

            // At the end of a segment, the chain continues toward the next checkpoint if there is
            // one. A new chain with no next step counts as the end of the path.
            if (targetCheckpointIndex + 1 < _checkpointNodes.Length)
            {
                targetCheckpointIndex = targetCheckpointIndex + 1;
                currentVectorNode = MapManager.Instance.PathManager.GetVectorNode(node, _checkpointNodes[targetCheckpointIndex]);

                if (null == currentVectorNode.NextVector)
                {
                    currentVectorNode = null;
                }
            }
            else
            {
                currentVectorNode = null;
            }
        }
        else
        {
            // Inside a segment, the node returned is the one after the new chain position.
            node = currentVectorNode.NextVector.Node;
        }
        return node;
    }

    /// <summary>
    /// Gives the node that offset steps ahead would reach, or the current node when offset is
    /// negative or no step is left. The result can be null if the path ends before offset steps.
    /// </summary>
    public Node<MapWaypointEntity> GetTargetNode(int offset)
    {
        if (null == _currentVectorNode || null == _currentVectorNode.NextVector || offset < 0)
        {
            return _currentNode;
        }

        int tmpTargetCheckpointIndex = _targetCheckpointIndex;
        VectorNode<MapWaypointEntity> tmpCurrentVectorNode = _currentVectorNode;
        Node<MapWaypointEntity> node = _currentNode;

        // Each pass advances the copies, so _currentVectorNode and _targetCheckpointIndex stay as
        // they are.
        for (int i = 0; i < offset; i++)
        {
            node = GetNextNode(ref tmpTargetCheckpointIndex, ref tmpCurrentVectorNode);
        }
        return node;
    }

    /// <summary>
    /// Looks ahead up to offset steps but stops short of the last step of a segment and at a Prime
    /// tile, returning the node one step behind where the walk stopped. It returns null if the very
    /// first step would reach a segment's end.
    /// </summary>
    public Node<MapWaypointEntity> GetTargetNodeOrBeforeFinish(int offset)
    {
        if (null == _currentVectorNode || null == _currentVectorNode.NextVector || offset < 0)
        {
            return _currentNode;
        }

        int tmpTargetCheckpointIndex = _targetCheckpointIndex;
        VectorNode<MapWaypointEntity> tmpCurrentVectorNode = _currentVectorNode;
        Node<MapWaypointEntity> node = _currentNode;
        Node<MapWaypointEntity> prevNode = _currentNode;

        for (int i = 1; i <= offset; i++)
        {
            // Checks two steps ahead, so the walk never steps onto a segment's final node.
            if (null == tmpCurrentVectorNode.NextVector.NextVector)
            {
                if (i == 1)
                {
                    return null;
                }
                break;
            }
            else
            {
                // A Prime tile ends the walk, so the node before it is returned.
                if (null != node.Value && node.Value.tileType == TileTypes.Prime)
                    break;
                prevNode = node;
                node = GetNextNode(ref tmpTargetCheckpointIndex, ref tmpCurrentVectorNode);
            }
        }
        // Because prevNode trails node, offset 3 with no early stop returns the node two steps
        // ahead.
        return prevNode;
    }
}
