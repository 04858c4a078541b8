using com.fenbenix.td.map;
using UnityEngine;
using com.fenbenix.td.utils;

namespace com.fenbenix.td.entities.towers
{
    /// <summary>
    /// Holds placement state of a tower; it has no behavior of its own.
    /// </summary>
    public class Tower
    {
        /// <summary>
        /// Погружен в грунт.
        /// </summary>
        private bool _placed;
        /// <summary>
        /// Погружен в грунт.
        /// </summary>
        public bool placed { get { return _placed; } set { _placed = value; } }

        /// <summary>
        /// Тип башни: "Small", "Medium", "Large"
        /// </summary>
        private string _towerType;
        /// <summary>
        /// Тип башни: "Small", "Medium", "Large"
        /// </summary>
        public string towerType { get { return _towerType; } set { _towerType = value; } }

        /// <summary>
        /// Позиция на которой башня была установлена изначально, до передвижения
        /// </summary>
        private Vector3 _placedPosition;
        public Vector3 placedPosition { get { return _placedPosition; } set { _placedPosition = value; } }

        private bool _readyToFire;
        public bool readyToFire { get { return _readyToFire; } set { _readyToFire = value; } }

        //targetVector это вектор смещения башни
        private Vector3 _targetVector;
    }
}
