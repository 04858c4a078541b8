/*
 * Moves an entity along map waypoints towards a list of checkpoints and applies tile modifiers
 * when it arrives at each node. InitPath sets the start node, the target checkpoint and the
 * current VectorNode chain; onReset then places the entity and aims it at the next vector's node.
 * Each OnReachedTarget calls GetNextNode, which steps along the chain and switches to the next
 * checkpoint's chain at the end of a segment. A null vector node means there is no route left, and
 * the entity is treated as finished or parked.
 */
using System;
using UnityEngine;
using com.fenbenix.td.ai;
using com.fenbenix.td.entities.enemies;
using com.fenbenix.td.map;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;



public class MoveByPathComponent2 : MoveComponent {
    /// <summary>
    /// Node the entity is at or has most recently reached; GetNextNode advances it.
    /// </summary>
    private Node<MapWaypointEntity> _currentNode;
    /// <summary>
    /// Current link in the vector chain towards the target checkpoint. Null means there is no route
    /// left to follow.
    /// </summary>
    private VectorNode<MapWaypointEntity> _currentVectorNode;
    private Node<MapWaypointEntity>[] _checkpointNodes;
    /// <summary>
    /// Index into _checkpointNodes of the checkpoint the current chain leads to.
    /// </summary>
    private int _targetCheckpointIndex;


    public MoveByPathComponent2() {     
    }

    public Node<MapWaypointEntity> CurrentNode {
        get { return _currentNode; }
    }

    public Node<MapWaypointEntity>[] CheckpointNodes {
        get { return _checkpointNodes; }
    }

    public int TargetCheckpointIndex {
        get { return _targetCheckpointIndex; }
    }

    public override void Awake() {
        base.Awake();
    }

    /// <summary>
    /// Converts ordered paths into checkpoint nodes. A nonzero path index is remapped to that
    /// path's toTile node's position in the checkpoint array, because path indices and checkpoint
    /// indices need not match.
    /// </summary>
    public void InitPath(PathSL[] orderedPaths, int orderedPathsIndex, Node<MapWaypointEntity> currentNode) {
        var checkpointNodes = MapManager.Instance.PathManager.OrderedPathsToCheckpoints(orderedPaths);
        if(checkpointNodes.Length <= 1 ) {
            orderedPathsIndex = 0;
        } else if(orderedPathsIndex > 0) {
            var node = MapManager.Instance.PathManager.GetPathNodeByKey(orderedPaths[orderedPathsIndex].toTile);
            orderedPathsIndex = Array.IndexOf(checkpointNodes,node);
        }


        InitPath(checkpointNodes, orderedPathsIndex, currentNode);
    }

    /// <summary>
    /// Parks the entity on one named tile with no checkpoints, so the empty-array branch below
    /// applies.
    /// </summary>
    public void InitPath(string tileName) {        
        InitPath(new Node<MapWaypointEntity>[0], 0, MapManager.Instance.PathManager.GetPathNodeByKey(tileName));        
    }

    /// <summary>
    /// Zero checkpoints leave the entity on currentNode, and one checkpoint parks it there; both
    /// leave no vector, so onReset marks the tile occupied. With more checkpoints and a null
    /// currentNode, index 0 starts at checkpoint 0 heading for 1; index 2 starts at checkpoint 1
    /// heading for 2.
    /// </summary>
    public void InitPath(Node<MapWaypointEntity>[] checkpointNodes, int targetCheckpointIndex, Node<MapWaypointEntity> currentNode) {
        _checkpointNodes = checkpointNodes;

        if(checkpointNodes.Length == 0) {
            _currentNode = currentNode;
            targetCheckpointIndex = 0;
            _currentVectorNode = null;
        } else if(checkpointNodes.Length == 1) {
            _currentNode = checkpointNodes[0];
            targetCheckpointIndex = 0;
            _currentVectorNode = null;
        } else {            
            
            // A passed-in currentNode is the start node, heading for the given checkpoint; when it is
            // null the start is taken from the checkpoints instead.
            _currentNode = currentNode;
            _targetCheckpointIndex = targetCheckpointIndex;
            if(currentNode == null) {
                if(targetCheckpointIndex == 0) {
                    _currentNode = checkpointNodes[0];
                    _targetCheckpointIndex = 1;
                } else {
                    _currentNode = checkpointNodes[targetCheckpointIndex - 1];
                    _targetCheckpointIndex = targetCheckpointIndex;                    
                }
            }

            
            _currentVectorNode = MapManager.Instance.PathManager.GetVectorNode(_currentNode, _checkpointNodes[_targetCheckpointIndex]);
        }
    }

    /// <summary>
    /// base.onReset runs first because it clears the finish flag and rolls the random swarm offsets
    /// that the TargetTransform setter below uses.
    /// </summary>
    protected override void onReset() {
        base.onReset();        

        GameObjectInfo currentGO = _currentNode.Value.info;

        if(calculateProximity) {
            
            // Proximity is the node mesh's half-width scaled by the node's x scale. For example,
            // extents.x of 10 and a scale of 2 give 20 units.
            distanceProximity = currentGO.mesh.mesh.bounds.extents.x * currentGO.transform.localScale.x;
        }

        // A zero position means no position was preserved, so the entity is snapped to its current
        // node.
        if(_currentPosition == Vector3.zero) {
            var tankInfo = Owner.info;
            tankInfo.transform.position = currentGO.transform.position;
        }

        // With no route, the entity claims the tile it stands on and counts as finished.
        if(_currentVectorNode == null) {
            _currentNode.Value.occupiedBy = Owner;
            _currentNode.Value.occupied = true;
            _hasReachedFinish = true;
        }
        
        

        _hasReachedTarget = false;
        
        // A chain link with no successor marks the end of a segment, so the chain is advanced
        // before aiming.
        if(_currentVectorNode != null && _currentVectorNode.NextVector == null) {
            CalcNextVextorNode();
        }
        
        if(_currentVectorNode != null && _currentVectorNode.NextVector != null) {
            
            TargetTransform = _currentVectorNode.NextVector.Node.Value.info.transform; //next node
            
            Owner.info.transform.LookAt(targetVector3);
        }
        
    }

    /// <summary>
    /// The base call clears the target. If GetNextNode still yields a route, its returned vector
    /// always has a NextVector, so the retarget is valid. Otherwise the target stays null and the
    /// finish block at the end runs.
    /// </summary>
    protected override void OnReachedTarget() {
        base.OnReachedTarget();
        
        if(_currentVectorNode != null ) {
            
            CalcNextVextorNode();
            if(_currentVectorNode != null) {
                TargetTransform = _currentVectorNode.NextVector.Node.Value.info.transform; //next node
                _hasReachedTarget = false;
            } else {
                _targetTransform = null;
            }
        }

        if (_currentNode != null)
        {
            // Tile effects apply only to enemies. On a Lives tile with a prime tile on the map,
            // only prime carriers apply a copy whose Prime field is retyped as Lives. Without a
            // prime tile, the tile modifier is applied directly.
            ModifierComponent mod = _currentNode.Value.LookupComponentByType<ModifierComponent>();
            if (Owner is BaseEnemyEntity)
            {
                if (mod.currentModifier.HasModifierField(ModifierFieldTypes.Lives))
                {
                    if (null != MapManager.Instance.map.primeTile)
                    {
                        if (((BaseEnemyEntity)Owner).isCarryingPrime)
                        {
                            //subtract HitPoints = Prime
                            Modifier modifier = mod.currentModifier.DeepCopy();
                            ModifierField primeField = modifier.GetFieldByType(ModifierFieldTypes.Prime);
                            if (null != primeField)
                                primeField.modType = ModifierFieldTypes.Lives;

                            GameManager.Instance.modifierComponent.ApplyModifier(modifier, false);
                        }
                    }
                    else
                        GameManager.Instance.modifierComponent.ApplyModifier(mod.currentModifier, false);


                    // The enemy is added to the kill list only while the game's Lives value is
                    // still above zero.
                    if (GameManager.Instance.modifierComponent.currentModifier.fields[ModifierFieldTypes.Lives].modValue > 0)
                        ((BaseEnemyEntity)Owner).AddToKillList();
                }

                // Prime handoff happens when both the tile and the owner carry a Prime field. An
                // unowned prime pushes its modifier onto the tile.
                if (mod.currentModifier.HasModifierField(ModifierFieldTypes.Prime) &&
                    Owner.modifierComponent.currentModifier.HasModifierField(ModifierFieldTypes.Prime))
                {
                    if (Owner.modifierComponent.currentModifier.parentComponent == null)
                        Owner.modifierComponent.currentModifier.parentComponent = Owner.modifierComponent;   

                    if(Owner is PrimeEntity && !((PrimeEntity)Owner).IsOwned)
                        mod.ApplyModifier(Owner.modifierComponent.currentModifier, false);
                }
                
                if (Owner is BaseEnemyEntity && !((BaseEnemyEntity)Owner).isCarryingPrime)
                {
                    mod.ApplyModifier(Owner.modifierComponent.currentModifier, false);
                }
            }
        }
        

        // No target after the step means the route is over.
        if (null == _targetTransform)
        {
            _hasReachedFinish = true;
            OnReachedFinish();
            if(deactivateOnReachedFinish)
                Owner.Deactivate();
        }
    }

    /// <summary>
    /// Start and stop requests are ignored without a route, so parked entities never begin moving.
    /// </summary>
    public override void StartStopWithDelay(bool start, float delay) {
        if(_currentVectorNode != null) {
            base.StartStopWithDelay(start, delay);
        }
    }

    private VectorNode<MapWaypointEntity> CalcNextVextorNode() {
        _currentNode = GetNextNode(ref _targetCheckpointIndex, ref _currentVectorNode);
        return _currentVectorNode;
    }

    /// <summary>
    /// Returns Int32.MaxValue with no checkpoints and 0 when the route is over. Otherwise it
    /// returns the current link's NodesCount.
    /// </summary>
    public int NodesCountToCheckpoint() {
        if(_checkpointNodes.Length < 1) {
            return Int32.MaxValue;
        }

        if(_currentVectorNode == null) {
            return 0;
        }

        return _currentVectorNode.NodesCount;
    }

    /// <summary>
    /// Advances the chain by one link and returns the node reached. For checkpoints [A,B,C] at the
    /// last link of A→B, it returns B, sets the index to 2 and loads B→C. When that chain has no
    /// step, or no checkpoint is left, the vector is cleared.
    /// </summary>
    private Node<MapWaypointEntity> GetNextNode(ref int targetCheckpointIndex, ref VectorNode<MapWaypointEntity> currentVectorNode) {
        Node<MapWaypointEntity> nextNode = null;
        if(currentVectorNode == null) {
            return nextNode;
        }
        // Moves to the successor link, or stays put when there is none.
        currentVectorNode = currentVectorNode.NextVector != null ? currentVectorNode.NextVector : currentVectorNode;
        
        if(currentVectorNode.NextVector == null) {
            nextNode = currentVectorNode.Node;
            
            if(targetCheckpointIndex + 1 < _checkpointNodes.Length) {
                targetCheckpointIndex = targetCheckpointIndex + 1;
                currentVectorNode = MapManager.Instance.PathManager.GetVectorNode(nextNode, _checkpointNodes[targetCheckpointIndex]);
                if(currentVectorNode.NextVector == null) {
                    currentVectorNode = null;
                }
            } else {
                currentVectorNode = null;
            }
        } else {
            nextNode = currentVectorNode.NextVector.Node;
        }
        return nextNode;        
    }

    /// <summary>
    /// Simulates offset steps on local copies, so the real path state is untouched. An offset of 0,
    /// or an ended route, returns the current node.
    /// </summary>
    public Node<MapWaypointEntity> GetTargetNode(int offset) {
        if(_currentVectorNode == null || _currentVectorNode.NextVector == null) {
            return _currentNode;
        }

        int tempTargetCheckpointIndex = _targetCheckpointIndex;
        VectorNode<MapWaypointEntity> tempVectorNode = _currentVectorNode;
        Node<MapWaypointEntity> tempNode = _currentNode;
        for(int index = 0; index < offset; index++) {
            tempNode = GetNextNode(ref tempTargetCheckpointIndex, ref tempVectorNode);
        }

        return tempNode;
    }
}
