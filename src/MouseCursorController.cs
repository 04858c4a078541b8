/*
 * Replaces the system cursor with an atlas sprite chosen from what the UI camera hovers. Each
 * Update keeps info's transform at z -215. In windowed mode, a pointer near the edge gets the
 * system cursor and the transparent sprite. Otherwise the hovered object is classified as camera
 * area, card, button or plain, but only when the hovered object changes. That type and the left
 * mouse button then pick a sprite name, and UICursor.Set runs only when the name differs from the
 * current one.
 */
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.resource;

public class MouseCursorController : Mediator {

    public UIAtlas atlas;
    
    /// <summary>
    /// Sprite names looked up in atlas.
    /// </summary>
    public static string CURSOR_ARROW      = "cursor_arrows";
    public static string CURSOR_ARROW_OVER = "cursor_arrows_over";
    public static string CURSOR_HAND       = "cursor_hand";
    public static string CURSOR_HAND_GRAB  = "cursor_hand_grab";

    public static string NO_CURSOR         = "Transparent";

    public bool showInEditor = true;

    public enum HoveredObjectTypes {
        None,
        Normal,
        CameraManager,
        Card,
        Button
    }
 
    public Vector3 lPos;

    private Camera _camera;

    private UIRoot _root;

    private string _currentCursor;

    /// <summary>
    /// Null forces the next hovered object to be classified again.
    /// </summary>
    private GameObject _lastHoveredObject;

    private HoveredObjectTypes _hoveredObjectType;

    public override void Awake ()
    {
        base.Awake();

        _root = NGUITools.FindInParents<UIRoot>(gameObject);
        _camera = NGUITools.FindCameraForLayer(gameObject.layer);

        // The system cursor stays hidden except at the window edge in windowed mode.
        Cursor.visible = false;
    }

    public override void Start ()
    {
        base.Start();


        var tmpPos = info.transform.localPosition;
        // Update puts this z back every frame if anything changes it.
        tmpPos.z = -215;
        info.transform.localPosition = tmpPos;

        _currentCursor       = CURSOR_ARROW;
        UICursor.Set(atlas, _currentCursor);

        _hoveredObjectType = HoveredObjectTypes.Normal;

        _lastHoveredObject = null;
    }

    public override void Update()
    {
        base.Update();

        var pos = info.transform.localPosition;

        if (pos.z != -215) {
            pos.z                       = -215;
            info.transform.localPosition = pos;
        }

        var rect = GUIUtils.GetScreenSize(_camera, _root);

        // Compares the position against half the screen size minus 1, which assumes the UI origin
        // is at the screen centre. With a width of 1024, any |x| above 511 counts as outside.
        if (!Screen.fullScreen && (Mathf.Abs(pos.y) > rect.height/2 - 1 || Mathf.Abs(pos.x) > rect.width/2 - 1 ))
        {
            _hoveredObjectType = HoveredObjectTypes.None;
            _lastHoveredObject = null;
            if (!Cursor.visible) {
                Cursor.visible = true;
            }
        }
        else {
            if (Cursor.visible)
            {
                Cursor.visible = false;
            }
            
            if (UICamera.hoveredObject != null) {
                GameObject current = UICamera.hoveredObject;

                // Classification is cached until the hovered object changes, but the mouse button
                // is read every frame below.
                if (current != _lastHoveredObject) {
                    _lastHoveredObject = current;

                    // Order decides overlaps: camera area first, then any card component, then
                    // button components.
                    if (current.GetComponent<CameraManager>() != null)
                    {
                        _hoveredObjectType = HoveredObjectTypes.CameraManager;
                    }
                    else if (current.GetComponent<SessionDeckCardUIButton>() != null ||
                            current.GetComponent<MediumCardController>() != null ||
                            current.GetComponent<ViewDeckItem>() != null ||
                            current.GetComponent<DragCardController>() != null)
                    {
                        _hoveredObjectType = HoveredObjectTypes.Card;
                    }
                    else if (current.GetComponent<UIButtonColor>() != null ||
                             current.GetComponent<UIControl>())
                    {
                        _hoveredObjectType = HoveredObjectTypes.Button;
                    }
                    else
                    {
                        _hoveredObjectType = HoveredObjectTypes.Normal;
                    }
                }
            }
            else {
                _lastHoveredObject = null;
                _hoveredObjectType = HoveredObjectTypes.Normal;
            }
        }

        string cursorType;

        switch (_hoveredObjectType)
        {
            case HoveredObjectTypes.None:
                cursorType = NO_CURSOR;
                break;

            case HoveredObjectTypes.Normal:
                cursorType = CURSOR_ARROW;
                break;

            case HoveredObjectTypes.CameraManager:
                // The camera area shows the plain arrow and switches to the grab hand only while
                // the left button is held.
                if (!Input.GetMouseButton(0))
                {
                    cursorType = CURSOR_ARROW;
                }
                else
                {
                    cursorType = CURSOR_HAND_GRAB;
                }
                break;

            case HoveredObjectTypes.Card:
                if (Input.GetMouseButton(0))
                {
                    cursorType = CURSOR_HAND_GRAB;
                }
                else
                {
                    cursorType = CURSOR_HAND;
                }
                break;

            case HoveredObjectTypes.Button:
                cursorType = CURSOR_ARROW_OVER;
                break;

            default:
                cursorType = NO_CURSOR;
                break;
        }

        if (cursorType != _currentCursor)
        {
            UICursor.Set(atlas, cursorType);
            _currentCursor = cursorType;
            info.transform.localPosition = pos;
        }
    }


}
