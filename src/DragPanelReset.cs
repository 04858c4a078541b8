/*
 * Saves the panel's local position and clip range in Awake; ResetPosition puts both back, undoing
 * any scrolling since.
 */
using UnityEngine;

public class DragPanelReset : MonoBehaviour
{
    UIPanel _panel;
    Vector3 _position;
    Transform _transform;
    Vector4 _clipRange;
    void Awake()
    {
        _transform = transform;
        _panel = GetComponent<UIPanel>();
        _position = _transform.localPosition;
        _clipRange = _panel.clipRange;
    }

    public void ResetPosition()
    {
        _transform.localPosition = _position;
        _panel.clipRange = _clipRange;
    }
}
