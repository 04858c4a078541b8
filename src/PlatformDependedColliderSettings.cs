/*
 * Overrides a BoxCollider's size with a serialized value, but only in the web player or the
 * editor, and draws that size as a cyan wire box while the object is selected.
 */
using UnityEngine;

public class PlatformDependedColliderSettings : MonoBehaviour
{
    [SerializeField]
    private Vector3 _webPlayerColliderSize;
    [SerializeField]
    private BoxCollider _boxCollider;

    
    void Start ()
    {
        // UnityEngine.Object converts to false when missing or destroyed, so this falls back to a
        // collider on the same object.
        if (false == _boxCollider)
        {
            _boxCollider = GetComponent<BoxCollider>();
        }
    }

    void OnDrawGizmosSelected ()
    {
        if (_boxCollider)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireCube(transform.position + _boxCollider.center,Vector3.Scale(transform.lossyScale,_webPlayerColliderSize));
        }
    }
    
    void Update ()
    {
        if (false == _boxCollider)
        {
            return;
        }

        // Applied every frame, so on these platforms the serialized size overrides any other
        // change.
        if (Application.isWebPlayer || Application.isEditor)
        {
            _boxCollider.size = _webPlayerColliderSize;   
        }
    }
}
