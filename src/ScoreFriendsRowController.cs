/*
 * Fills one leaderboard row from a score entry. Awake looks up the labels, backgrounds and crown
 * sprite by child name, and InitRow writes the place, name, score and avatar. InitRow also
 * highlights the current player's row and shows a crown for the top three places.
 */
using com.fenbenix.td.model;
using com.fenbenix.td.transaction;
using UnityEngine;

public class ScoreFriendsRowController : MonoBehaviour
{
	private UILabel placeLabel;
	private UILabel nameLabel;
	private UILabel scoreLabel;

	private UISlicedSprite bg1;
	private UISlicedSprite bg2;
	private UISlicedSprite bg3;
	private UISprite crownSprite;

	public string avatarUrl;
	public ShareSocialController shareSocialButtonController;
	public UITexture avatarSprite;
	
	void Awake()
	{
		// Each field stays null when the named child is absent.
		Transform t = this.transform.FindChild("PlaceLabel");
		if(t != null)
		{
			placeLabel = t.GetComponent<UILabel>();
		}
		t = this.transform.FindChild("NameLabel");
		if(t != null)
		{
			nameLabel = t.GetComponent<UILabel>();
		}
		t = this.transform.FindChild("ScoreLabel");
		if(t != null)
		{
			scoreLabel = t.GetComponent<UILabel>();
		}
		t = this.transform.FindChild("CrownSprite");
		if(t != null)
		{
			crownSprite = t.GetComponent<UISprite>();
		}
		t = this.transform.FindChild("Bg1");
		if(t != null)
		{
			bg1 = t.GetComponent<UISlicedSprite>();
		}
		t = this.transform.FindChild("Bg2");
		if(t != null)
		{
			bg2 = t.GetComponent<UISlicedSprite>();
		}
		t = this.transform.FindChild("Bg3");
		if(t != null)
		{
			bg3 = t.GetComponent<UISlicedSprite>();
		}

		// The share button is hidden by default and shown only on the current player's row.
		shareSocialButtonController.gameObject.transform.localScale = Vector3.zero;
	}
	
	public void InitRow(PlayerScorePosition friendInfo, bool facebook)
	{
		placeLabel.text = friendInfo.position.ToString();
		nameLabel.text = friendInfo.GetName(!facebook);
		scoreLabel.text = friendInfo.score.ToString("#,##0");

		avatarSprite.material = ResourceManager.Instance.GetAvatarMaterial(friendInfo.GetAvatarId(!facebook), friendInfo.GetAvatarURL(!facebook));
		
		// Rows are created fresh for each page, so the highlight and crown are set once and never
		// reset here.
		if (friendInfo.id == ProfileManager.Instance.Profile.Id)
		{
			bg1.spriteName = "tFieldLight";
			bg2.spriteName = "tFieldLight";
			bg3.spriteName = "tFieldLight";
			shareSocialButtonController.gameObject.transform.localScale = Vector3.one;
		}
		
		// Places 1 to 3 get a gold, silver or bronze crown sized to its sprite; later places hide
		// the crown by zero scale.
		if (friendInfo.position < 4) 
		{
		switch(friendInfo.position)
		{
			case 1:
			crownSprite.spriteName = "gold_crown";
				break;
			case 2:
			crownSprite.spriteName = "silver_crown";
				break;
			case 3:
			crownSprite.spriteName = "bronze_crown";
				break;
		}
		crownSprite.MakePixelPerfect();
		}
		else
		{
			crownSprite.transform.localScale = Vector3.zero;
		}
	}
}
