/*
 * Keeps a header title in sync with the current panel of panelManager. The localized title is
 * placed in a child label, the left and right decorations are moved outward by half the printed
 * text width, and the glow is stretched to match. Start must find the child parts before
 * SetTitleString or Arrange run.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TitleController : MonoBehaviour
{
    public UIPanelManager panelManager;
    private UILabel titleLabel;
    private UISlicedSprite glow;
    private UISprite leftDecor;
    private UISprite rightDecor;
    public bool isArrange = true;

    void Awake()
    {
        // isArrange is cleared on wake and set again only once Arrange has positioned the parts.
        isArrange = false;
    }

	// Use this for initialization
	void Start () 
    {
        Transform trans = transform.FindChild("Label");
        if (trans != null)
        {
            titleLabel = trans.GetComponent<UILabel>();
        }

        trans = transform.FindChild("Glow");
        if (trans != null)
        {
            glow = trans.GetComponent<UISlicedSprite>();
        }

        trans = transform.FindChild("LeftDecor");
        if (trans != null)
        {
            leftDecor = trans.GetComponent<UISprite>();
        }

        trans = transform.FindChild("RightDecor");
        if (trans != null)
        {
            rightDecor = trans.GetComponent<UISprite>();
        }

        // The subscription is made in Start, after the child lookups, so SwitchTab never runs
        // before the parts are found.
        panelManager.CurrentPanelChanged += SwitchTab;
	}

    public void SetTitleString(string str)
    {
        titleLabel.text = str;
        Arrange();
    }

    private void SwitchTab(object sender, System.EventArgs ar)
    {
        // The localization key is "#" plus the uppercased panel name, so a panel named "ShopPanel"
        // looks up "#SHOPPANEL".
        SetTitleString(Localization.instance.Get("#" + panelManager.CurrentPanel.name.ToUpper()));
    }

    /// <summary>
    /// For a printed width of 120, the decorations go to x -240 and 240 (half width plus 180), and
    /// the glow is scaled to 200 wide (width plus 80) by 17 high.
    /// </summary>
    void Arrange()
    {
        float widthInPixels = TextUtils.GetPrintedWidth(titleLabel);
        leftDecor.transform.localPosition = new Vector3(-Mathf.Round(widthInPixels / 2) - 180, 0, 0);
        rightDecor.transform.localPosition = new Vector3(Mathf.Round(widthInPixels / 2) + 180, 0, 0);
        glow.transform.localScale = new Vector3(Mathf.Round(widthInPixels) + 80, 17, 0);

        isArrange = true;
    }
}
