/*
 * Pulls this panel back to the local position it had on its first Update whenever horizontal
 * dragging is off and nothing is pressed. Each frame it springs the transform toward that position
 * and shifts the clip range by the opposite amount, so the content follows the move. It also
 * disables any SpringPanel on the object and refreshes the scrollbars.
 */
using UnityEngine;

public class AutoScrollIOSStyle : IgnoreTimeScale
{
    /// <summary>
    /// Spring-back target, captured once; the hash flag stops later frames from overwriting it.
    /// </summary>
    private Vector3 hashPosition;

    private SpringPanel sp;
    private UIDraggablePanel dragPanel;
    private UIPanel panel;
    private bool hash;

    void Start()
    {
        dragPanel = GetComponent<UIDraggablePanel>();
        panel = GetComponent<UIPanel>();
    }

    void Update()
    {
        if (!hash)
        {
            hash = true;
            hashPosition = transform.localPosition;
        }
        // Looked up every frame until found, so a SpringPanel added after Start is still caught.
        if (sp == null)
        {
            sp = GetComponent<SpringPanel>();
        }
        if (sp != null && !dragPanel.shouldMoveHorizontally)
        {
        
            sp.enabled = false;
        }
        // Any touch or a held left mouse button counts as the user holding the panel, and the
        // pull-back pauses.
        bool isDown = false;
        if (Input.touchCount > 0 || Input.GetMouseButton(0))
        {
            isDown = true;
        }
        if (!dragPanel.shouldMoveHorizontally && !isDown)
        {
            float time = Time.deltaTime;


            Vector3 LocalPositionPrev = transform.localPosition;

           

                Vector3 localPosition = NGUIMath.SpringLerp(transform.localPosition, hashPosition, 1f,
                                                        time * 5f);

          transform.localPosition = localPosition;


          // The transform moves by delt and clipRange moves by -delt. For example, a step of (+4,
          // 0) shifts clip x by -4.
          Vector3 delt = transform.localPosition-LocalPositionPrev;
            Vector4 cr = panel.clipRange;
            cr.x += -delt.x;
            cr.y += -delt.y;
          

            panel.clipRange = cr;

        
            
        
            if (dragPanel != null)
            {
                dragPanel.UpdateScrollbars(false);
            }

        }
    }
}
