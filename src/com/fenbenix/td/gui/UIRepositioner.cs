/*
 * Switches a set of transforms between their original local positions and configured alternative
 * ones, hiding flagged entries instead of moving them. The first Reposition call records the
 * original positions, in whichever direction it is called, and later calls restore to those.
 */
using UnityEngine;

namespace com.fenbenix.td.gui
{
    public class UIRepositioner : MonoBehaviour
    {
        [SerializeField]
        private PositionInfo[] _Positions;

        private Vector3[] _startPositions;
        private bool _initiated;

        public void Reposition(bool toNewPositions)
        {
            // Positions are captured only once, so later changes made by other code are not taken
            // as the originals.
            if (!_initiated)
            {
                _startPositions = new Vector3[_Positions.Length];
                for (int i = 0; i < _Positions.Length; i++)
                {
                    _startPositions[i] = _Positions[i].Transform.localPosition;
                }
                _initiated = true;

            }
            if (toNewPositions)
            {
                for (int i = 0; i < _Positions.Length; i++)
                {
                    // Hidden entries keep their position; restoring resets that position and
                    // reactivates them.
                    if (_Positions[i].Hide)
                    {
                        _Positions[i].Transform.gameObject.SetActive(false);
                    }
                    else
                    {
                        _Positions[i].Transform.localPosition = _Positions[i].NewPosition;
                    }
                }
            }
            else
            {
                for (int i = 0; i < _Positions.Length; i++)
                {
                    _Positions[i].Transform.localPosition = _startPositions[i];
                    if (_Positions[i].Hide)
                    {
                        _Positions[i].Transform.gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// One entry; when moving to the new layout, Hide takes precedence over NewPosition.
        /// </summary>
        [System.Serializable]
        public class PositionInfo
        {
            public Transform Transform;
            public Vector3 NewPosition;
            public bool Hide;
        }
    }
}
