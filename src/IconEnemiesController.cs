/*
 * Shows a horizontal row of wave enemy icons, each drawn from a sprite name, with a hint tooltip
 * for the icon under the mouse or pressed. Setting Icons rebuilds the row: it reuses or
 * instantiates icon objects up to maxCount, hides or destroys the surplus, lays the visible ones
 * out left to right and, when a gamepad is connected, rebuilds the pad navigation grid over them.
 * Mouse and press events reach OnHintShow and OnHintHide through UIButtonMessage components added
 * to each icon, while a pad selection starts a four-second timer that hides the hint. Awake has to
 * run before icons are laid out because it supplies the icon width.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class IconEnemiesController : MonoBehaviour
{
    public GameObject waveIconPrefab;
    public float space;
    public float hintAdditionalY;
    public Transform hint;
    public UILabel hintLabel;
    public UISprite hintBackground;
    public int maxCount = 8;
    public bool caching = true;
    public string[] icons;

    /// <summary>
    /// Pool of icon objects in display order; entries past the current icon count are hidden when
    /// caching is on and destroyed otherwise.
    /// </summary>
    private List<WaveIconController> _waveIcons = new List<WaveIconController>();
    private float _iconWidth;
    public PadPanelController PanelController;

    public string[] Icons
    {
        get { return icons; }
        set
        {
            // Null becomes an empty array so OnSetIcons can read Length; with no icons, every
            // pooled icon is hidden or destroyed.
            icons = value ?? new string[0];
            OnSetIcons();
        }
    }

    void Awake()
    {
        // Read once from the prefab, so every icon is laid out with the same width.
        _iconWidth = waveIconPrefab.GetComponent<WaveIconController>().width;
        hintLabel.enabled = false;
        hintBackground.enabled = false;

        if (PanelController == null)
        {
            PanelController = gameObject.AddComponent<PadPanelController>();
        }

        PanelController.DisableAxisNavigation();
        PanelController.KeyForMoveRight = ControllerButtons.BUMPER_LEFT;

        PanelController.KeyForInput = ControllerButtons.NONE;
        PanelController.ItemSelectedEvent += ChangeHoveredIcon;
        
        PanelController.actionForSelect = AnimationOrTween.Trigger.OnPress;
    }

    void ChangeHoveredIcon(object sender, AnimationOrTween.Trigger e)
    {
        // Stops any earlier HideHints before starting a new one, so the hint hides four seconds
        // after the latest selection.
        StopAllCoroutines();
        StartCoroutine(HideHints());
    }

    IEnumerator HideHints()
    {
        yield return new WaitForSeconds(4);
        OnHintHide(gameObject);
    }

    void Start()
    {
        Icons = icons;
    }

    void OnSetIcons()
    {
        // Names beyond maxCount are ignored; for example, 10 names with maxCount 8 show only the
        // first 8.
        var count = Mathf.Min(icons.Length, maxCount);
        for (int i = 0; i < count; i++)
        {
            WaveIconController icon;
            
            if (i >= _waveIcons.Count)
            {
                icon = ((GameObject)Instantiate(waveIconPrefab)).GetComponent<WaveIconController>();
                icon.transform.parent = transform;
                icon.transform.localScale = icon.transform.lossyScale;
                icon.transform.localPosition = Vector3.zero;

                // Four message components send mouse over and out, and press and release, to the
                // hint handlers on this object, passing the icon's GameObject.
                var callback = icon.gameObject.AddComponent<UIButtonMessage>();
                callback.target = gameObject;
                callback.trigger = UIButtonMessage.Trigger.OnMouseOver;
                callback.functionName = "OnHintShow";

                callback = icon.gameObject.AddComponent<UIButtonMessage>();
                callback.target = gameObject;
                callback.trigger = UIButtonMessage.Trigger.OnMouseOut;
                callback.functionName = "OnHintHide";

                callback = icon.gameObject.AddComponent<UIButtonMessage>();
                callback.target = gameObject;
                callback.trigger = UIButtonMessage.Trigger.OnPress;
                callback.functionName = "OnHintShow";

                callback = icon.gameObject.AddComponent<UIButtonMessage>();
                callback.target = gameObject;
                callback.trigger = UIButtonMessage.Trigger.OnRelease;
                callback.functionName = "OnHintHide";
                
                _waveIcons.Add(icon);
            }
            else
            {
                icon = _waveIcons[i];
            }

            icon.IsVisible = true;
            icon.sprite.spriteName = icons[i];
            icon.sprite.MakePixelPerfect();
        }

        if (caching)
        {
            // Hidden icons stay in the pool and are reused by the next set.
            for (int i = count; i < _waveIcons.Count; i++)
            {
                _waveIcons[i].IsVisible = false;
            }
        }
        else
        {
            // Removes from the end so the remaining indices still match the icon order.
            while(count < _waveIcons.Count)
            {
                var icon = _waveIcons[_waveIcons.Count - 1];
                Destroy(icon.gameObject);
                _waveIcons.RemoveAt(_waveIcons.Count - 1);
            }
        }

        RepositionIcons();
    }

    void RepositionIcons()
    {
        
        // Positions are icon centres starting half a width in: with width 40 and space 10, centres
        // fall at 20, 70, 120.
        var position = new Vector3(_iconWidth / 2f, 0f, 0f);
        for (int i = 0; i < _waveIcons.Count; i++)
        {
            var icon = _waveIcons[i];
            if(icon.IsVisible)
            {
                icon.transform.localPosition = position;
                position += new Vector3(_iconWidth + space, 0f, 0f);
                
            }            
        }

        // The navigation grid is rebuilt only when at least one pad is connected.
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            var iconsGo = new List<GameObject>();
            foreach (var icon in _waveIcons)
            {
                if (icon.IsVisible)
                {
                    iconsGo.Add(icon.gameObject);
                }
            }

            if (PanelController.firstElement != null)
            {
                // Closes any open hint before the grid is replaced.
                OnHintHide(PanelController.firstElement.gameObject);
            }
            
            PanelController.firstElement = PadPanelController.CreateNodeGrid(iconsGo, false, true);
        }
        
    }

    void OnHintShow(GameObject go)
    {
        var p = go.transform.localPosition + new Vector3(0f, hintAdditionalY, 0f);
        // The hint is placed above the icon, with x and y rounded to whole units.
        hint.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);

        hintLabel.enabled = true;
        var spriteName = go.GetComponent<WaveIconController>().sprite.spriteName;
        // The key comes from the upper-cased sprite name, so sprite "orc" gives "#CREEP_ORC_HINT".
        hintLabel.text = Localization.instance.Get("#CREEP_" + spriteName.ToUpper() + "_HINT");

        hintBackground.enabled = true;
    }

    void OnHintHide(GameObject go)
    {
        hintLabel.enabled = false;
        hintBackground.enabled = false;
        
        // Also cancels a pending HideHints timer, along with every other coroutine on this
        // component.
        StopAllCoroutines();
    }
}
