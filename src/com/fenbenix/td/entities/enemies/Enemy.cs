/*
 * Holds an enemy's state as plain values: its wave, speed, health, path position and type. Every
 * property only reads or writes its backing field, with no checks or clamping, so callers must
 * keep values such as currentHealth within range.
 */
using UnityEngine;

using com.fenbenix.td.ai;
using com.fenbenix.td.map;
namespace com.fenbenix.td.entities.enemies
{
	public class Enemy
	{
		private Wave _wave;
		private float _speed;
		private float _maxHealth;
		private int _currentTileIndex;
		private int _currentPathIndex;
		/// <summary>
		/// Current node in the waypoint graph, kept alongside the tile and path indexes.
		/// </summary>
		private Node<MapWaypointEntity> _currentPathNode;
		private Vector3 _targetVector;
		private float _currentHealth;
		private string _enemyType;
		
		#region properties
		
		public Wave wave
		{
			get {return this._wave;}
			set {this._wave = value;}
		}
		public float speed
		{
			get {return this._speed;}
			set {this._speed = value;}
		}
		public float maxHealth
		{
			get {return this._maxHealth;}
			set {this._maxHealth = value;}
		}
		public int currentTileIndex
		{
			get {return this._currentTileIndex;}
			set {this._currentTileIndex = value;}
		}
		public int currentPathIndex
		{
			get {return this._currentPathIndex;}
			set {this._currentPathIndex = value;}
		}
		public Node<MapWaypointEntity> currentPathNode
		{
			get {return this._currentPathNode;}
			set {this._currentPathNode = value;}
		}
		public float currentHealth
		{
			get {return this._currentHealth;}
			set {this._currentHealth = value;}
		}
		public string enemyType
		{
			get {return this._enemyType;}
			set {this._enemyType = value;}
		}
		
		#endregion
	}
}
