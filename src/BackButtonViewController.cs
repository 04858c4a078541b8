/*
 * Switches the back button's sprite whenever panelManager changes panels. It shows the home sprite
 * when the user arrives at level select from the score or credits panel. It shows the return
 * sprite when credits is opened from anywhere but the play menu, and in that case also sets level
 * select as the first back target.
 */
using UnityEngine;

public class BackButtonViewController : MonoBehaviour {

    public UIPanelManager panelManager;

	// Use this for initialization
	void Awake () {
        panelManager.CurrentPanelChanged += new System.EventHandler(HandlePanelManagerCurrentPanelChanged);
	}

    /// <summary>
    /// Comparing against the current sprite name skips the reassignment and MakePixelPerfect when
    /// the sprite is already right.
    /// </summary>
    private void HandlePanelManagerCurrentPanelChanged(object sender, System.EventArgs e)
    {
        if ((panelManager.PrevPanel != null) && (panelManager.CurrentPanel != null))
        {
            // The return exits the handler early, so the credits branch below is never evaluated
            // after the home sprite has been set.
            if ((panelManager.PrevPanel.name == "ScorePanel") || (panelManager.PrevPanel.name == "CreditsPanel"))
            {
                if ((panelManager.CurrentPanel.name == "LevelSelectPanel") && (panelManager.BackBtnImage.spriteName != "exit_button_home"))
                {
                    panelManager.BackBtnImage.spriteName = "exit_button_home"; // LOC
                    panelManager.BackBtnImage.MakePixelPerfect();
                    return;
                }
            }
        }
        if (panelManager.CurrentPanel != null)
        {
            if (panelManager.CurrentPanel.name == "CreditsPanel")
            {
                // A null PrevPanel counts as not coming from the play menu, so opening credits
                // first still takes this branch.
                if ((panelManager.PrevPanel == null) || ((panelManager.PrevPanel != null) && (panelManager.PrevPanel.name != "PlayMenuPanel")))
                {
	                // firstBackPanel is only overwritten together with the sprite change; if the
	                // return sprite is already shown, the back target is left as it was.
	                if (panelManager.BackBtnImage.spriteName != "exit_button_returne") // LOC
	                {
		                // Хак: Будет возвращаться в пэйдж выбора уровней
		                panelManager.firstBackPanel = "LevelSelectPanel";
						
		                panelManager.BackBtnImage.spriteName = "exit_button_returne"; // LOC
						panelManager.BackBtnImage.MakePixelPerfect();
	                }
                }
            }
        }
    }
}
