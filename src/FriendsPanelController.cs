/*
 * Builds and drives the friends strip of the play menu. Awake instantiates the deck prefab, finds
 * scene widgets by name and retargets tweens of the opened-state container at them. Start fills
 * the deck and subscribes to the menu panel and to profile changes. The panel moves between
 * Closed, Minimized and Opened through Change2State: the mini tween covers Closed and Minimized,
 * the opened tween covers Minimized and Opened, and jumps that skip a state chain two steps
 * through AllTweensFinished handlers. The slide buttons scroll the deck one friend at a time, with
 * firstInGrid indexing the first shown friend in LastSortedFriends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.fenbenix.td.transaction;
using com.fenbenix.objectmodel;
using com.fenbenix.td.model;
using UnityEngine;

public class FriendsPanelController : BaseMediator {
	public GameObject friendsPanelPrefab;
	private FriendsDeckPanelController friendsDeckController;
	/// <summary>
	/// panState is stepped with ++ and --, so Closed, Minimized and Opened must be consecutive enum
	/// values in that order.
	/// </summary>
	private FriendsPanelState panState;
	public UIPanelController pan;
	private UICheckbox chekbox;
	private UISprite upArrowCheckbox;
	public UISprite downArrowCheckbox;
	private UILabel labelInTitle;
	public bool activatedTween;
	private UIButtonController slideRightBtn;
	private UIButtonController slideLeftBtn;
	public int firstInGrid;
	/// <summary>
	/// savedState is the last Opened or Minimized target and is never Closed, so reactivating the
	/// panel restores the last visible mode.
	/// </summary>
	public FriendsPanelState savedState;
	public UITweenContainer miniTween;
	private UITweenContainer openedTween;
	public PlayerScorePosition[] LastSortedFriends = new PlayerScorePosition[0];

	public override void Awake()
	{
		base.Awake();
		// The deck controller is reparented under this object at unit scale, so the prefab's root
		// is only used as a container to find it.
		GameObject friendsPanel = UnityEngine.Object.Instantiate<GameObject>(this.friendsPanelPrefab);
		this.friendsDeckController = friendsPanel.GetComponentInChildren<FriendsDeckPanelController>();
		this.friendsDeckController.transform.parent = base.transform;
		this.friendsDeckController.transform.localScale = new Vector3(1f, 1f, 1f);
		if (Platforms.LessThen768)
		{
			this.friendsDeckController.transform.localPosition = new Vector3(-120f, 0f, 0f);
		}
		else
		{
			this.friendsDeckController.transform.localPosition = new Vector3(0f, 0f, 0f);
		}
		// Each of these lookups needs an active scene object with exactly this name and component;
		// a missing one throws here.
		this.pan = GameObject.Find("PlayMenuPanel").GetComponent<UIPanelController>();
		this.chekbox = GameObject.Find("UpDownButton").GetComponent<UICheckbox>();
		this.upArrowCheckbox = GameObject.Find("upArrowCheckbox").GetComponent<UISprite>();
		this.downArrowCheckbox = GameObject.Find("downArrowCheckbox").GetComponent<UISprite>();
		this.labelInTitle = GameObject.Find("labelInTitle").GetComponent<UILabel>();
		// Sends the checkbox's notifications to this object, where OnActivate toggles between
		// Opened and Minimized.
		this.chekbox.eventReceiver = base.gameObject;
		this.slideRightBtn = GameObject.Find("SlideRight").GetComponent<UIButtonController>();
		this.slideLeftBtn = GameObject.Find("SlideLeft").GetComponent<UIButtonController>();
		this.slideRightBtn.Click += this.SlideRight;
		this.slideLeftBtn.Click += this.SlideLeft;
		this.openedTween = base.GetComponent<UITweenContainer>();
		this.miniTween = GameObject.Find("MiniTweenCont").GetComponent<UITweenContainer>();
		this.panState = FriendsPanelState.Closed;
		this.savedState = FriendsPanelState.Opened;
		// These fixed indices require the opened tween container to hold at least nine Vector3
		// tweens and three alpha tweens, ordered as the scene sets them up.
		this.openedTween.vector3Tweens[3].target = this.friendsDeckController.gameObject;
		if (Platforms.LessThen768)
		{
			// When Platforms.LessThen768 holds, the deck sits at x = -120, so its tween path keeps
			// that x and rises 115 units.
			this.openedTween.vector3Tweens[3].from = new Vector3(-120f, 0f, 0f);
			this.openedTween.vector3Tweens[3].to = new Vector3(-120f, 115f, 0f);
		}
		this.openedTween.vector3Tweens[5].target = this.labelInTitle.gameObject;
		this.openedTween.vector3Tweens[6].target = this.downArrowCheckbox.gameObject;
		this.openedTween.vector3Tweens[7].target = this.upArrowCheckbox.gameObject;
		this.openedTween.vector3Tweens[8].target = this.upArrowCheckbox.transform.parent.gameObject;
		this.openedTween.alfaTweens[0].target = this.labelInTitle.gameObject;
		this.openedTween.alfaTweens[1].target = this.upArrowCheckbox.gameObject;
		this.openedTween.alfaTweens[2].target = this.downArrowCheckbox.gameObject;
	}

	private void BindToFriends()
	{
		// Both the Friends collection and the whole profile route to the same handler, so any
		// profile property change rebuilds the deck.
		ProfileManager.Instance.Profile.Friends.PropertiesChanged += this.Friends_PropertiesChanged;
		ProfileManager.Instance.FriendsUpdated += this.Friends_Updated;
		ProfileManager.Instance.Profile.PropertiesChanged += this.Friends_PropertiesChanged;
	}

	private void Friends_Updated(object sender, EventArgs e)
	{
		// A full rebuild: the deck is cleared, the friend list refetched and the deck refilled.
		// PanelActivate then reopens the panel if it is idle.
		this.friendsDeckController.ClearDeck();
		this.LastSortedFriends = this.GetFriendsWithoutMine();
		this.friendsDeckController.InitWithList(this.FormFriendsList());
		this.PanelActivate(null, null);
	}

	private void Friends_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
	{
		this.Friends_Updated(null, null);
	}

	public override void Start()
	{
		base.Start();
		// LastSortedFriends must be filled before PanelActivate, which only shows the panel when
		// at least one friend other than the player exists.
		this.LastSortedFriends = this.GetFriendsWithoutMine();
		this.friendsDeckController.InitWithList(this.FormFriendsList());
		this.PanelActivate(null, null);
		if (this.pan != null)
		{
			this.pan.EventStartDeactivating += this.PanelDeactivateFromStartMenu;
			this.pan.EventStartActivating += this.PanelActivateFromStartMenu;
		}
		this.BindToFriends();
	}

	private PlayerScorePosition[] GetFriendsWithoutMine()
	{
		List<PlayerScorePosition> list = new List<PlayerScorePosition>();
		PlayerScorePosition[] friendLeaderboard = ProfileManager.Instance.Profile.GetFriendLeaderboard();
		foreach (PlayerScorePosition entry in friendLeaderboard)
		{
			// Filters the player's own entry by id, keeping leaderboard order.
			if (entry.id != ProfileManager.Instance.Profile.Id)
			{
				list.Add(entry);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Picks up to five leaderboard entries around the player: at most four entries before the
	/// player, then the player, then entries after the player until five are taken. Entries before
	/// the player are the first four met, not the nearest. Example: A,B,C,D,E,Me,F gives
	/// A,B,C,D,Me; A,Me,B,C,D,E gives A,Me,B,C,D. Without the player, the first four are returned.
	/// </summary>
	private PlayerScorePosition[] FormFriendsList()
	{
		List<PlayerScorePosition> list = new List<PlayerScorePosition>();
		bool foundSelf = false;
		PlayerScorePosition[] friendLeaderboard = ProfileManager.Instance.Profile.GetFriendLeaderboard();
		foreach (PlayerScorePosition entry in friendLeaderboard)
		{
			if (entry.id == ProfileManager.Instance.Profile.Id)
			{
				list.Add(entry);
				foundSelf = true;
				// The player was the fifth entry added, so the list is already full.
				if (list.Count == 5)
				{
					break;
				}
			}
			else
			{
				if (foundSelf)
				{
					if (list.Count < 5)
					{
						list.Add(entry);
						continue;
					}
					break;
				}
				else if (list.Count < 4)
				{
					list.Add(entry);
					continue;
				}
			}
		}
		return list.ToArray();
	}

	private void OnDestroy()
	{
		if (null != this.pan)
		{
			this.pan.EventStartDeactivating -= this.PanelDeactivateFromStartMenu;
			this.pan.EventStartActivating -= this.PanelActivateFromStartMenu;
		}
		if (null != this.slideRightBtn)
		{
			this.slideRightBtn.Click -= this.SlideRight;
		}
		if (null != this.slideLeftBtn)
		{
			this.slideLeftBtn.Click -= this.SlideLeft;
		}
		if (null != this.openedTween)
		{
			this.openedTween.AllTweensFinished -= this.ChangingUpStep;
		}
		if (null != this.miniTween)
		{
			this.miniTween.AllTweensFinished -= this.ChangingDownStep;
		}
		if (ProfileManager.Instance != null)
		{
			ProfileManager.Instance.Profile.Friends.PropertiesChanged -= this.Friends_PropertiesChanged;
			ProfileManager.Instance.FriendsUpdated -= this.Friends_Updated;
			ProfileManager.Instance.Profile.PropertiesChanged -= this.Friends_PropertiesChanged;
		}
	}

	private void UpdateAvatar()
	{
		if (this.friendsDeckController.MineFriendCard != null)
		{
			this.friendsDeckController.ClearDeck();
		}
	}

	private void PanelActivateFromStartMenu(object sender, EventArgs e)
	{
		this.PanelActivate(null, null);
	}

	public void PanelDeactivateFromStartMenu(object sender, EventArgs e)
	{
		if (null != this.pan)
		{
			// Tweens are stopped first so the Change2State guard, which skips while both
			// containers are playing, lets the close run.
			if (this.panState == FriendsPanelState.Opened || this.panState == FriendsPanelState.Minimized || this.panState == FriendsPanelState.Closed)
			{
				this.miniTween.StopTweens();
				this.openedTween.StopTweens();
				this.Change2State(FriendsPanelState.Closed);
			}
		}
	}

	public void PanelActivate(object sender, EventArgs e)
	{
		// The panel only shows while the play menu is the current panel and the player has at
		// least one friend, and only when no chained transition is in progress.
		if (this.pan.IsCurrent && this.LastSortedFriends.Length > 0)
		{
			this.openedTween.Refresh();
			if (!this.activatedTween)
			{
				this.Change2State(this.savedState);
			}
		}
	}

	private void OnActivate()
	{
		AudioManager.Instance.PlayGUISound("Click_Arrow");
		if (this.panState == FriendsPanelState.Minimized)
		{
			this.Change2State(FriendsPanelState.Opened);
		}
		else
		{
			if (this.panState == FriendsPanelState.Opened)
			{
				this.Change2State(FriendsPanelState.Minimized);
			}
		}
	}

	public void UpdateArrows()
	{
		// For example, with seven friends the left arrow is off at 0 and the right arrow is off
		// once firstInGrid reaches 3.
		if (this.firstInGrid == 0)
		{
			this.slideLeftBtn.IsEnabled = false;
		}
		else
		{
			this.slideLeftBtn.IsEnabled = true;
			this.slideLeftBtn.background.alpha = 1f;
		}
		if (this.firstInGrid >= this.LastSortedFriends.Length - 4)
		{
			this.slideRightBtn.IsEnabled = false;
		}
		else
		{
			this.slideRightBtn.IsEnabled = true;
			this.slideRightBtn.background.alpha = 1f;
		}
	}

	/// <summary>
	/// Drops the deck card at the edge being scrolled away and inserts the friend entering at the
	/// other edge. It must run before firstInGrid changes. Sliding right removes card 0 and adds
	/// LastSortedFriends[firstInGrid + 4]; sliding left removes card 4 and adds
	/// LastSortedFriends[firstInGrid - 1]. If the edge card is the player's own card, the neighbour
	/// one step inward is removed instead.
	/// </summary>
	private void PastePlayer(bool toTheRight)
	{
		int index = 4;
		if (toTheRight)
		{
			index = 0;
		}
		if (toTheRight)
		{
			if (this.friendsDeckController._deckCards[index].currentState == StateEnumFriends.Mine)
			{
				index++;
			}
		}
		else
		{
			if (this.friendsDeckController._deckCards[index].currentState == StateEnumFriends.Mine)
			{
				index--;
			}
		}
		// Reparenting takes the card out of the deck at once, since Object.Destroy only completes
		// after the current frame.
		this.friendsDeckController._deckCards[index].transform.parent = base.gameObject.transform;
		UnityEngine.Object.Destroy(this.friendsDeckController._deckCards[index].gameObject);
		this.friendsDeckController._deckCards.RemoveAt(index);
		PlayerScorePosition player;
		if (toTheRight)
		{
			player = this.LastSortedFriends[this.firstInGrid + 4];
		}
		else
		{
			player = this.LastSortedFriends[this.firstInGrid - 1];
		}
		if (toTheRight)
		{
			this.friendsDeckController.PastePlayer(player);
		}
		else
		{
			this.friendsDeckController.PastePlayer(player);
		}
		this.friendsDeckController.UpdateDeck();
	}

	private void SlideRight(object sender, EventArgs e)
	{
		this.PastePlayer(true);
		this.firstInGrid++;
		this.UpdateArrows();
	}

	private void SlideLeft(object sender, EventArgs e)
	{
		this.PastePlayer(false);
		this.firstInGrid--;
		this.UpdateArrows();
	}

	/// <summary>
	/// Second half of Opened to Closed: the opened tween has finished, so the state steps to
	/// Minimized, the handler detaches itself to fire only once, and the mini tween is then started
	/// towards Closed.
	/// </summary>
	private void ChangingUpStep(object sender, EventArgs e)
	{
		this.panState--;
		this.openedTween.AllTweensFinished -= this.ChangingUpStep;
		if (this.friendsDeckController.gameObject.GetComponent<TweenPosition>() != null)
		{
			this.friendsDeckController.gameObject.GetComponent<TweenPosition>().callWhenFinished = string.Empty;
		}
		// panState is already Minimized here, so panState - 1 is Closed.
		FriendsPanelState newState = this.panState - 1;
		this.Change2State(newState);
	}

	/// <summary>
	/// Second half of Closed to Opened: the mini tween has finished, so the state steps to
	/// Minimized, the handler detaches itself, and the opened tween then runs towards Opened.
	/// </summary>
	private void ChangingDownStep(object sender, EventArgs e)
	{
		this.panState++;
		this.miniTween.AllTweensFinished -= this.ChangingDownStep;
		if (this.friendsDeckController.gameObject.GetComponent<TweenPosition>() != null)
		{
			this.friendsDeckController.gameObject.GetComponent<TweenPosition>().callWhenFinished = string.Empty;
		}
		FriendsPanelState newState = this.panState + 1;
		this.Change2State(newState);
	}

	private void Change2State(FriendsPanelState newState)
	{
		if (newState != this.panState)
		{
			// Proceeds unless both tween containers are playing at once.
			if (!this.miniTween.Playing || !this.openedTween.Playing)
			{
				// activatedTween stays true only while a two-step chain is pending; each single
				// step below resets it, which lets PanelActivate act again.
				this.activatedTween = true;
				if (newState == FriendsPanelState.Opened)
				{
					this.savedState = FriendsPanelState.Opened;
				}
				else
				{
					if (newState == FriendsPanelState.Minimized)
					{
						this.savedState = FriendsPanelState.Minimized;
					}
				}
				// Single steps move panState immediately and play one container, forward (false)
				// to open further or in reverse (true) to close. Two-step jumps leave panState
				// unchanged and finish in ChangingUpStep or ChangingDownStep.
				if (newState == FriendsPanelState.Closed)
				{
					if (this.panState == FriendsPanelState.Minimized)
					{
						this.activatedTween = false;
						this.panState--;
						this.miniTween.Play(true, null);
					}
					else
					{
						if (this.panState == FriendsPanelState.Opened)
						{
							this.openedTween.Play(true, null);
							this.openedTween.AllTweensFinished += this.ChangingUpStep;
							this.openedTween.Play(true, null);
						}
					}
				}
				else
				{
					if (newState == FriendsPanelState.Minimized)
					{
						if (this.panState == FriendsPanelState.Closed)
						{
							this.activatedTween = false;
							this.panState++;
							this.miniTween.Play(false, null);
						}
						else
						{
							if (this.panState == FriendsPanelState.Opened)
							{
								this.activatedTween = false;
								this.panState--;
								this.openedTween.Play(true, null);
							}
						}
					}
					else
					{
						if (newState == FriendsPanelState.Opened)
						{
							if (this.panState == FriendsPanelState.Closed)
							{
								this.miniTween.AllTweensFinished += this.ChangingDownStep;
								this.miniTween.Play(false, null);
							}
							else
							{
								if (this.panState == FriendsPanelState.Minimized)
								{
									this.activatedTween = false;
									this.panState++;
									this.openedTween.Play(false, null);
								}
							}
						}
					}
				}
			}
		}
	}
}
