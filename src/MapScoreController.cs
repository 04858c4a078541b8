/*
 * Shows the friend scoreboard for one story map at a time and lets the player page through the
 * maps. Awake builds an ordered list of level keys, and currentMap indexes into it. ShowMap fills
 * the level header, stars or wave count, mode button and paging arrows, then rebuilds the friend
 * grid through InitGrid. Paging comes from slide events of the list, which are hooked only while
 * the panel is active, or from ShowPrevPage and ShowNextPage. _hardMode is shared by every redraw
 * so that paging keeps the chosen difficulty.
 */
using UnityEngine;
using com.fenbenix.td.transaction;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.core;
using com.fenbenix.td.model;

public class MapScoreController : MonoBehaviour 
{
	public UIGrid NormalGridPanel;

	public UISprite LevelSprite;
	public UILabel LevelLabel;
	public UILabel PlayLabel;
	public UILabel levelScore;

	public UILabel wavesCount;

	public GameObject stars;
	public UISprite star1;
	public UISprite star2;
	public UISprite star3;

    public ScoreController scoreController;

    private List<string> mapKeys = new List<string>();

    private LevelStatistic _currentLevelStat;

    private UIPanelController _panel;
    public UISprite modeButtonIcon;
	public UILabel modeButtonLabel;

	public GameObject modeButton;

    public ListSlide2 listSlideMaps;
    bool blockSlide = false;

    public GameObject MapScorePrefab;

    public int currentMap;

    private bool _hardMode;
    private void Awake()
    {
        // Keeps only Normal and Survival levels that have LevelSL data, ordered by LevelSL.index,
        // so list position matches the order in which maps are paged.
        mapKeys = ProfileManager.Instance.Profile.StoryLevels.Values.Where(ls => ( ls.Mode == GameModes.Normal || ls.Mode == GameModes.Survival ) && ls.LevelSL != null).OrderBy(ls => ls.LevelSL.index).Select(ls => ls.LevelKey).ToList();
        _panel = GetComponent<UIPanelController>();
        // Slide events are subscribed on activation and removed on deactivation, so a hidden panel
        // does not react to slides.
        _panel.EventActivated += Handle_panelEventActivated;
        _panel.EventDeactivated += Handle_panelDeactivated;
    }

    void Handle_panelEventActivated (object sender, System.EventArgs e)
    {
		// Redraws with whatever map and mode ShowMap last stored, including calls made while the
		// panel was inactive.
		ShowMap(mapKeys[currentMap], _hardMode);
		scoreController.currentTab = 0;

		// A left slide shows the previous map and a right slide shows the next one.
		listSlideMaps.SlideLeftEvent += SlideRight;
		listSlideMaps.SlideRightEvent += SlideLeft;
		listSlideMaps.UnpressedEvent += Unpressed;
    }

    void Handle_panelDeactivated (object sender, System.EventArgs e)
    {
		listSlideMaps.SlideLeftEvent -= SlideRight;
		listSlideMaps.SlideRightEvent -= SlideLeft;
		listSlideMaps.UnpressedEvent -= Unpressed;
    }

    void PlayClick()
    {
		// Only an unlocked level, with a status above zero, is passed on to be played.
		if (currentMap >= 0 && currentMap < mapKeys.Count)
		{
			string key = mapKeys[currentMap];
			LevelStatistic stat = ProfileManager.Instance.Profile.GetStoryLevel(key, _hardMode);
			if(stat != null && stat.Status > 0)
			{
				scoreController.LeaderboardPlayButtonClick(key);
			}
		}
    }
    							
	public void ShowMap(string levelKey, bool hardMode)
	{
		// An unknown key returns before _hardMode changes, so the previous map and mode stay in
		// effect.
		currentMap = mapKeys.IndexOf(levelKey);

		if(currentMap == -1)
		{
			return;
		}

		_hardMode = hardMode;
		    
	    // When inactive, only the index and mode are stored; the activation handler draws them
	    // later.
	    if (gameObject.activeSelf)
        {
            LevelStatistic stat = ProfileManager.Instance.Profile.GetStoryLevel(levelKey, _hardMode);
			
		    if (stat != null)
		        InitGrid(NormalGridPanel, stat.LevelKey + stat.Mode);
            if (stat != null)
            {
    		    LevelSprite.spriteName = stat.LevelSL.sceneName;
                PlayLabel.gameObject.SetActive(stat.Status > 0);
				// These modes count waves, shown out of 250, in place of the three stars.
				if(stat.Mode.IsSurvival() || stat.Mode == GameModes.Event || stat.Mode == GameModes.Arena)
				{
					wavesCount.enabled = true;
					wavesCount.text = stat.Stars.ToString() + "/" + 250;
					
					if (stars.activeSelf)
						stars.gameObject.SetActive(false);
				}
				else
				{
					wavesCount.enabled = false;
					
					if (!stars.activeSelf)
						stars.gameObject.SetActive(true);
					
					// Each star lights once Stars reaches its number; with 2 stars, star1 and
					// star2 are lit and star3 is dimmed.
					star1.spriteName = (stat.Stars < 1 ) ? "star_big_deactive" : "star_big";
					star2.spriteName = (stat.Stars < 2 ) ? "star_big_deactive" : "star_big";
					star3.spriteName = (stat.Stars < 3 ) ? "star_big_deactive" : "star_big";
				}
    		    
				levelScore.text = stat.Score.ToString();
            }

            // Event and Arena levels have no heroic variant, so their mode button is hidden.
            if (stat != null && stat.Mode != GameModes.Event && stat.Mode != GameModes.Arena)
            {
				if (!modeButton.activeSelf)
					modeButton.SetActive(true);
				
                if (hardMode)
                {
                    LevelLabel.text = string.Format(@"{0} {1}", Localization.instance.Get(stat.LevelSL.name), Localization.instance.Get(@"#HEROIC_S"));
					modeButtonIcon.spriteName = "sword_blue";
					// The button is labelled with the mode it would switch to, not the current
					// one.
					modeButtonLabel.text = Localization.instance.Get(@"#NORMAL");
				}
                else
                {
                    LevelLabel.text = Localization.instance.Get(stat.LevelSL.name);
					modeButtonIcon.spriteName = "sword_red";
					modeButtonLabel.text = Localization.instance.Get(@"#HEROIC");
				}
            }
			else
			{
				if (stat != null)
					LevelLabel.text = Localization.instance.Get(stat.LevelSL.name);
				if (modeButton.activeSelf)
					modeButton.SetActive(false);
			}

            // Arrows are hidden with a zero scale rather than deactivated, so at the first map
            // only the previous arrow disappears.
            if (currentMap == 0)
            {
                scoreController.prevMap.transform.localScale = Vector3.zero;
            }
            else
            {
                scoreController.prevMap.transform.localScale = Vector3.one;
            }

            if (currentMap == mapKeys.Count - 1)
            {
                scoreController.nextMap.transform.localScale = Vector3.zero;
            }
            else
            {
                scoreController.nextMap.transform.localScale = Vector3.one;
            }
        }
	}
	
	private void InitGrid(UIGrid grid, string mapKey)
	{
		// Fetches the friend leaderboard for this key, passing a limit of 4.
		PlayerScorePosition[] scores = ProfileManager.Instance.Profile.GetFriendLeaderboardInStoryLevel(mapKey, 4);

		// Every panel under the grid except the grid's own panel is an old row from an earlier
		// redraw.
		foreach (var u in grid.GetComponentsInChildren<UIPanel>())
		{
			if (u.name != @"GridPanel")
			{			
				// Destroy only takes effect at the end of the frame, so each old row is moved out
				// of the grid first to keep Reposition from still laying it out.
				u.transform.parent = grid.transform.parent;
				Destroy(u.gameObject);
			}
		}
		
		for (int j = 0; j < scores.Length; j++)
		{										
			// Entries with a zero score get no row.
			if (scores[j].score != 0)
			{
				// create new entry
				var entry = (GameObject) Instantiate(MapScorePrefab, Vector3.zero, Quaternion.identity);
	
				// parenting new entry
				entry.GetComponentInChildren<UIPanel>().transform.parent = grid.transform;
	
				// calibrating local scale and position
				entry.transform.localPosition = Vector3.zero;
				entry.transform.localScale = Vector3.one;
	
				Transform root = entry.transform;
			
				Transform child = root.FindChild(@"Bg1");
				if (child != null)
				{
					var sprite = child.GetComponent<UISlicedSprite>();
					// The three background pieces are lit for the player's own entry and plain for
					// friends.
					sprite.spriteName = scores[j].id == ProfileManager.Instance.Profile.Id ? @"tFieldLight" : @"tField";
				}
				
				child = root.FindChild(@"Bg2");
				if (child != null)
				{
					var sprite = child.GetComponent<UISlicedSprite>();
					sprite.spriteName = scores[j].id == ProfileManager.Instance.Profile.Id ? @"tFieldLight" : @"tField";
				}
				
				child = root.FindChild(@"Bg3");
				if (child != null)
				{
					var sprite = child.GetComponent<UISlicedSprite>();
					sprite.spriteName = scores[j].id == ProfileManager.Instance.Profile.Id ? @"tFieldLight" : @"tField";
				}	
				
				child = root.FindChild(@"PlaceLabel");	
				if (child != null)
				{
					var placeLabel = child.GetComponent<UILabel>();					
					placeLabel.text = scores[j].position.ToString();		
				}
				
				child = root.FindChild(@"CrownSprite");
				if (child != null)
				{
					UISprite crownSprite = child.GetComponent<UISprite>();
					// Places 1 to 3 get a gold, silver or bronze crown; any other place hides the
					// crown by scaling it to zero.
					switch (scores[j].position)
					{
					case 1:
						crownSprite.spriteName = @"gold_crown";
						crownSprite.MakePixelPerfect();
						break;
						
					case 2:
						crownSprite.spriteName = @"silver_crown";
						crownSprite.MakePixelPerfect();
						break;
						
					case 3:
						crownSprite.spriteName = @"bronze_crown";
						crownSprite.MakePixelPerfect();
						break;
						
					default:
						crownSprite.transform.localScale = Vector3.zero;
						break;
					}
				}
						
				child = root.FindChild(@"NameLabel");		
				if (child != null)
				{
					UILabel nameLabel = child.GetComponent<UILabel>();
					nameLabel.text = scores[j].GetName();
				}
				
				child = root.FindChild(@"ScoreLabel");		
				if (child != null)
				{
					UILabel scoreLabel = child.GetComponent<UILabel>();
					// Scores are grouped by thousands, so 12345 shows as 12,345.
					scoreLabel.text = scores[j].score.ToString("#,##0");
				}
				
				child = root.FindChild(@"CardSprite");
				if (child != null)
				{
					UITexture cardSprite = child.GetComponent<UITexture>();
					cardSprite.material = ResourceManager.Instance.GetAvatarMaterial(scores[j].GetAvatarId(), scores[j].GetAvatarURL());
				}
			}
        }

        NormalGridPanel.Reposition();
        NormalGridPanel.gameObject.SetActive(true);
    }

	void Unpressed (object sender, System.EventArgs e)
	{
		// Releasing the press re-arms sliding, so each press pages at most once.
		blockSlide = false;
	}

    public void ShowPrevPage()
    {
        // Paging stops at the ends of the list and never wraps around.
        if (currentMap > 0)
        {
            --currentMap;
            ShowMap(mapKeys[currentMap], _hardMode);
        }
    }

    public void ShowNextPage()
    {
        if (currentMap < mapKeys.Count - 1)
        {
            ++currentMap;
            ShowMap(mapKeys[currentMap], _hardMode);
        }
    }
	
	private void SlideLeft(object sender, System.EventArgs e)
	{
		if (!blockSlide)
		{
			// The flag is set before paging, so repeated slide events during the same press are
			// ignored.
			blockSlide = true;
			ShowNextPage();
		}
	}
	
	private void SlideRight(object sender, System.EventArgs e)
	{
		
		if (!blockSlide)
		{
			blockSlide = true;
			ShowPrevPage();
		}
	}
	
	private void ModeSwitch()
	{
        // Toggles difficulty and redraws the same map in the other mode.
        _hardMode = !_hardMode;
        ShowMap(mapKeys[currentMap], _hardMode);
	}
}
