/*
 * Drives the menu shown for a tower that is already placed. Awake finds the widgets by name under
 * info, subscribes to GameManager events and restores from PlayerPrefs whether the stats panel is
 * open. InitPanel runs once alteringTower is set: it fills the sell and upgrade prices, enables or
 * dims the upgrade button against current gold, fills the stats panel and fades the menu in. Gold
 * changes come back through ModFieldValueHasChanged to redo the affordability check, and the sell
 * and upgrade handlers act on alteringTower, then hand control back by setting a GameManager play
 * state.
 */
using System;
using UnityEngine;
using com.fenbenix.td.core;
using com.fenbenix.td.affecting.modifiers;
using com.fenbenix.td.utils;

/// <summary>
/// Panel for UI elements, which responsible for handle selected again tower.
/// </summary>
 public class SessionTowerMenuUIPanelController: Mediator
 {
    /// <summary>
    /// PlayerPrefs key for the info-panel toggle, stored as 1 or 0; Awake reads it with a default
    /// of 1, so the panel starts open until the player closes it.
    /// </summary>
    private const string IS_TOWER_INFO_OPENED_KEY = "isTowerOpened";

    // Inspector fields
    public Vector3 startPosition;

	// Based data
	[HideInInspector] public BaseTowerEntity alteringTower;

	private UIButtonMessage _sellButton;
    private UISprite _sellIcon;
	private UILabel _sellPrice;

	private UIButtonMessage _upgradeButton;
	private Collider _upgradeButtonCollider;
	/// <summary>
	/// Captured once in Awake, before any dimming, so DarkIconSprite always derives the dark colour
	/// from the original and repeated calls never halve an already halved colour.
	/// </summary>
	private Color _defaultUpgradePriceColor;
	private UILabel _upgradePrice;
    private UILabel _upgradeMax;
	private Color _defaultIconColor;

	private UIButton _friendButton;
	private UISprite _upgradeBackgroundSprite;
	private AutoTweener _splash;

    private UITweenContainer _tweenContainer;

    private UISprite _lockSprite;
    private GameObject _infoPanelGO;
    private UILabel _damageLabel;
    private UILabel _speedLabel;
    private UILabel _rangeLabel;
    private GameObject _infoPanelBtn;
    
    private bool isOpenTowerInfo = true;
    /// <summary>
    /// Five ability rows, abilityItem1 to abilityItem5; Awake hides rows 1 to 4 and only row 0 is
    /// switched on or off by SetParamForInfoPanel.
    /// </summary>
    private IconTextFieldController[] _abilityParam = new IconTextFieldController[5];
    private Transform _backgroundTransform;

    //Pad fields
    public PadControllerClick _sellPadClick = null;
    public PadControllerClick _upgradeClick = null;
    public PadControllerClick _showMoreinfo = null;
    public Vector3 _offsetCard = new Vector3(64, 0, 0);

    public override void Awake()	{	        			
        base.Awake();

        // Convert.ToBoolean treats any non-zero int as true, so a missing key (default 1) means
        // open and a saved 0 means closed.
        isOpenTowerInfo = Convert.ToBoolean(PlayerPrefs.GetInt(IS_TOWER_INFO_OPENED_KEY, 1));

        GameManager.Instance.onStateChanged += GameStateHasChanged;
        GameManager.Instance.onPlayStateChanged += Instance_onPlayStateChanged;

        GameManager.Instance.onModFieldValueChanged += ModFieldValueHasChanged;
        _tweenContainer = info.gameObject.GetComponent<UITweenContainer>();
        // When the menu's tweens finish, the upgrade click's key is set back to BUTA, so the pad
        // button for upgrading answers only after the animation.
        _tweenContainer.AllTweensFinished += _tweenContainer_AllTweensFinished;

        _sellButton = SearchForGameObject(info.transform, "SellButton").GetComponent<UIButtonMessage>();

        _lockSprite = SearchForGameObject(info.transform, "LockSprite").GetComponent<UISprite>();
        if (null != _lockSprite)
        {
            _lockSprite.enabled = false;
        }

        if (null != _sellButton)
		{
            _sellPrice = _sellButton.transform.Find("SellLabel").GetComponent<UILabel>();
            _sellIcon = _sellButton.transform.Find("Icon").GetComponent<UISprite>();
		}


        _upgradeButton = SearchForGameObject(info.transform, "UpgradeButton").GetComponent<UIButtonMessage>();
        _upgradeClick = _upgradeButton.gameObject.GetComponent<PadControllerClick>();

        if (null != _upgradeButton)
		{
			_upgradeButtonCollider = _upgradeButton.gameObject.GetComponent<Collider>();
			_upgradePrice = _upgradeButton.transform.Find("UpgradeLabel").GetComponent<UILabel>();
            _upgradeMax = _upgradeButton.transform.Find("MaxLabel").GetComponent<UILabel>();
			_upgradeBackgroundSprite = _upgradeButton.transform.Find("IconX2").GetComponent<UISprite>();
			
			// Both default colours are read here, while still untouched, as the base for
			// DarkIconSprite.
			_defaultUpgradePriceColor = _upgradePrice.color;
			_defaultIconColor = _upgradeBackgroundSprite.color;
		}

		// Splash is played by UpdateAvailableCards when the upgrade turns affordable.
		_splash = SearchForGameObject(info.transform, "Splash").GetComponentInChildren<AutoTweener>();

        /// INFO ABILITES
        _infoPanelGO = SearchForGameObject(info.transform, "InfoPanel").gameObject;
        _damageLabel = SearchForGameObject(_infoPanelGO.transform, "param1").GetComponentInChildren<UILabel>();
        _speedLabel = SearchForGameObject(_infoPanelGO.transform, "param2").GetComponentInChildren<UILabel>();
        _rangeLabel = SearchForGameObject(_infoPanelGO.transform, "param3").GetComponentInChildren<UILabel>();

        _infoPanelBtn = SearchForGameObject(info.transform, "InfoButton").gameObject;

        _backgroundTransform = SearchForGameObject(_infoPanelGO.transform, "BackgroundPanel");

        for (var i = 0; i < 5; i++)
            _abilityParam[i] = SearchForGameObject(_infoPanelGO.transform, "abilityItem" + (i + 1).ToString()).GetComponent<IconTextFieldController>();

        // Starts at 1 so that row 0 stays as found; SetParamForInfoPanel decides its visibility
        // per tower.
        for (int i = 1; i < 5; i++)
            _abilityParam[i].Show(false);
	}

    /// <summary>
    /// Clearing the key on None stops the pad from firing the upgrade while no tower is being
    /// altered. In AlterTower a pad helper is built from whether the upgrade button is active and
    /// the sell collider enabled; any other state hides it. Both calls use the class's type name as
    /// the helper id, so show and hide refer to the same entry.
    /// </summary>
    void Instance_onPlayStateChanged(GamePlayStates playState, EventArgs e)
    {
        if (playState == GamePlayStates.None)
            _upgradeClick.Key = ControllerButtons.NONE;
        if (playState == GamePlayStates.AlterTower)
        {
            MessageBoxManager.Instance.ShowPadHelper(typeof(SessionTowerMenuUIPanelController).ToString(),
                GamePadHelpController.GetTowerInfo(_upgradeButton.gameObject.activeSelf, _sellButton.GetComponent<Collider>().enabled),
                 MessageBoxManager.PadHelpPriorities.Top, true);
        }
        else
        {
            MessageBoxManager.Instance.HidePadHelper(typeof(SessionTowerMenuUIPanelController).ToString());
        }
    }

    void _tweenContainer_AllTweensFinished(object sender, EventArgs e)
    {
        _upgradeClick.Key = ControllerButtons.BUTA;
    }

    public override void Start()	{        
        base.Start();

        // Overwrites the inspector value with the position at Start; GameStateHasChanged moves the
        // panel back here.
        startPosition = info.transform.position;       
    }
	
	void OnDestroy()
	{
		// Unsubscribes only while the GameManager singleton still exists, so teardown does not
		// reach for it once it is gone.
		if (GameManager.Exists)
		{
			GameManager.Instance.onStateChanged -= GameStateHasChanged;
			GameManager.Instance.onPlayStateChanged -= Instance_onPlayStateChanged;
			GameManager.Instance.onModFieldValueChanged -= ModFieldValueHasChanged;
		}
	}
	
	/// <summary>
	/// Does nothing while alteringTower is null. Sell price is the absolute gold value cast to int,
	/// e.g. modValue -37.5 truncates to -37 and shows 37.
	/// </summary>
	public void InitPanel()
	{
		if (null != alteringTower)
		{
			Modifier saleModifier = alteringTower.GetSaleModifier();
            if ((null != saleModifier) && (null != _sellPrice) && saleModifier.HasModifierField(ModifierFieldTypes.Gold))
            {
                _sellPrice.text = Mathf.Abs((int)saleModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue).ToString();
            }
			BaseUpgradeEntity upgradeEntity = alteringTower.GetNextUpgrade();

            //Если не куплен форж, то скрываем кнопку апгрейда
            if (!ProfileManager.Instance.Profile.ForgeOpened())
                _upgradeButton.gameObject.SetActive(false);
            
            //Двойная инициализация триггера нужна для того, чтобы SelectedHandler активировался при инициализации
            _upgradeButton.enabled = false;
            _upgradeButton.enabled = true;
			
			if (null != upgradeEntity)
			{
				Modifier upgradeModifier = upgradeEntity.modifierComponent.currentModifier;
				
				if (upgradeModifier.HasModifierField(ModifierFieldTypes.Gold))
				{
					float cost = Mathf.Abs(upgradeModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);
					_upgradePrice.text = Convert.ToString(Mathf.Abs(cost));
														
					// Compares the session's current gold with the cost: with cost 100, gold 120
					// enables the collider in normal colours, gold 80 disables it and dims the
					// icon and price.
					if (GameManager.Instance.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue >= cost)
					{
						_upgradeButtonCollider.enabled = true;
						DarkIconSprite(false);
					}
					else
					{
						_upgradeButtonCollider.enabled = false;
						DarkIconSprite(true);
					}
				}
				else
				{					
					if (upgradeModifier.HasModifierField(ModifierFieldTypes.Gold))
						_upgradePrice.text = string.Empty;
						
					// With no gold field the price label keeps its earlier text; only a warning is
					// logged.
					com.fenbenix.td.utils.Logger.LogWarning("WARNING: No upgrade cost for shooter " + alteringTower.shooter.info.transform.name.ToString());
				}
				
                _upgradeMax.enabled = false;
                _upgradePrice.enabled = true;
				_upgradeBackgroundSprite.enabled = true;
				
				//x4 if first upgrade success
				if (alteringTower.UpgradeLevel < 0)
					_upgradeBackgroundSprite.spriteName = "x2";
				else
					_upgradeBackgroundSprite.spriteName = "x4";
			}
			else
			{
                // No next upgrade: at max level the whole button is disabled and the Max label
                // shown; otherwise only the collider is turned off and the emptied price label
                // stays enabled.
                if (alteringTower.IsMaxUpgradeLevel())
                {
                    _upgradeButtonCollider.enabled = false;
                    _upgradeMax.enabled = true;
                    _upgradeButton.enabled = false;
                    _upgradePrice.enabled = false;

                }
                else
                {
                    _upgradeMax.enabled = false;
                    _upgradeButtonCollider.enabled = false;
                    _upgradePrice.enabled = true;
                }
				_upgradePrice.text = string.Empty;
				_upgradeBackgroundSprite.enabled = false;
			}

            // When the level blocks building, selling is locked: button and collider are off and
            // the sell icon and price give way to the lock sprite.
            if (LevelManager.Instance.CurrentLevel.LevelSL.blockBuild)
            {
                _sellButton.enabled = false;
                _sellButton.GetComponent<Collider>().enabled = false;
                DarkSellIconSprite(true);
            }

            UIImageCheckbox _infoBtn = _infoPanelBtn.GetComponent<UIImageCheckbox>();
            // The checkbox and info panel follow the saved toggle; Play(false) is the showing
            // direction (as in the fade-in below) and Play(true) the hiding one.
            _infoBtn.isChecked = isOpenTowerInfo;

            _infoPanelGO.GetComponent<UITweenContainer>().Play(!isOpenTowerInfo);
            _infoPanelGO.GetComponent<UIPanel>().enabled = isOpenTowerInfo;
            // Called inside the null check because SetParamForInfoPanel reads alteringTower and
            // its CardItem without checking.
            SetParamForInfoPanel();       
            
            //  fade-in
            _tweenContainer.Play(false);
		}
    }
	
    public void SellTowerButtonHandler()
    {
        if (null != alteringTower)
        {
            // The tower is handed to GameManager through the SellTower play state, then cleared
            // here so further presses do nothing until a new tower is assigned.
            GameManager.Instance.SetPlayState(GamePlayStates.SellTower, new EntitySelectedEventArgs(alteringTower), false);
            alteringTower = null;

			AudioManager.Instance.PlayGUISound("Click_Arrow");
        }
    }

	public void UpgradeButtonHandler()
	{
		if( null != alteringTower )
		{
			// The tower is upgraded first so that UpgradeLevel + 1 saved below is the new level,
			// the same offset SetParamForInfoPanel passes to GetAbilityValues.
			alteringTower.UpgradeTower();

			// сохраняем информацию о новом апгрейде башни
            if (GameManager.Instance.SessionState != null && alteringTower.CardItem != null)
			    GameManager.Instance.SessionState.UpgradeTower( alteringTower.CardItem.Key.ToString(), alteringTower.UpgradeLevel + 1);

            if (alteringTower.IsMaxUpgradeLevel())
            {
                _upgradeButtonCollider.enabled = false;
                _upgradeMax.enabled = true;
                _upgradePrice.enabled = false;
				_upgradeBackgroundSprite.enabled = false;
            }
            else
            {
                _upgradeBackgroundSprite.enabled = true;
                //x4 if first upgrade success
                if (alteringTower.UpgradeLevel < 0)
                    _upgradeBackgroundSprite.spriteName = "x2";
                else
                    _upgradeBackgroundSprite.spriteName = "x4";
            }

			Modifier saleModifier = alteringTower.GetSaleModifier();
            if ((null != saleModifier) && (null != _sellPrice) && saleModifier.HasModifierField(ModifierFieldTypes.Gold))
            {
                // Unlike InitPanel this value is not cast to int, so a fractional refund such as
                // 37.5 shows as 37.5.
                _sellPrice.text = Mathf.Abs(saleModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue).ToString();
            }

            // Leaving to None closes the alter state; Instance_onPlayStateChanged then clears the
            // upgrade pad key and hides the pad helper.
            GameManager.Instance.SetPlayState(GamePlayStates.None, EventArgs.Empty, false);

			AudioManager.Instance.PlayGUISound("Click_Arrow");
		}
	}

    /// <summary>
    /// Flips and saves the toggle at once. Opening enables the UIPanel before playing the show
    /// tween so it is visible; closing only plays the hide tween and leaves the UIPanel enabled.
    /// </summary>
    public void OnToggleTowerInfoButton()
    {
        isOpenTowerInfo = !isOpenTowerInfo;

        PlayerPrefs.SetInt(IS_TOWER_INFO_OPENED_KEY, Convert.ToInt32(isOpenTowerInfo));

        if (isOpenTowerInfo)
        {
            _infoPanelGO.GetComponent<UIPanel>().enabled = true; 
            _infoPanelGO.GetComponent<UITweenContainer>().Play(false);
        }
        else
        {
            _infoPanelGO.GetComponent<UITweenContainer>().Play(true);
        }
    }

    /// <summary>
    /// Fills the three stat labels from the shooter's current modifier, with 0 for any missing
    /// field. Damage is the negated Health value times ten, e.g. -2.34 gives 23.4 and rounds to 23;
    /// speed uses "0.##", so 1.5 shows 1.5 and 0.333 shows 0.33.
    /// </summary>
    public void SetParamForInfoPanel()
    {
        UIImageCheckbox shooterInfo = _infoPanelBtn.GetComponent<UIImageCheckbox>();
        if (alteringTower.shooter != null)
        {
            shooterInfo.IsVisible = true;
            ModifierField mf = alteringTower.shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.Health);
            _damageLabel.text = Mathf.RoundToInt((mf != null ? -mf.modValue : 0) * 10).ToString();
            mf = alteringTower.shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRate);
            _speedLabel.text = (mf != null ? mf.modValue : 0).ToString("0.##");
            mf = alteringTower.shooter.modifierComponent.currentModifier.GetFieldByType(ModifierFieldTypes.FireRange);
            _rangeLabel.text = (Mathf.RoundToInt(mf != null ? mf.modValue : 0)).ToString();

        }
        else
        {
            shooterInfo.IsVisible = false;
            _damageLabel.text = "0";
            _speedLabel.text = "0";
            _rangeLabel.text = "0";
        }

        // Description key is "#DESCR_" plus the upper-cased card key; a result still starting with
        // '#' is taken to mean no description exists.
        String abilityDescription = Localization.instance.Get("#DESCR_" + alteringTower.CardItem.Key.ToString().ToUpper());
        if (abilityDescription[0] != '#')
        {
            Vector3 size = _backgroundTransform.localScale;
            // The background is 90 units tall with a description row and 55 without; x and z scale
            // are kept.
            _backgroundTransform.localScale = new Vector3(size.x, 90, size.z);

            _abilityParam[0].Show(true);

            // Values for UpgradeLevel + 1 fill placeholders {0} to {2}; an array of any other
            // length leaves the text unformatted.
            float[] val = alteringTower.CardItem.Params.GetAbilityValues(alteringTower.UpgradeLevel + 1);

            if (val.Length == 1)
                abilityDescription = String.Format(abilityDescription, val[0]);
            else if (val.Length == 2)
                abilityDescription = String.Format(abilityDescription, val[0], val[1]);
            else if (val.Length == 3)
                abilityDescription = String.Format(abilityDescription, val[0], val[1], val[2]);

            _abilityParam[0].label.text = abilityDescription.ToUpper();
        }
        else
        {
            Vector3 size = _backgroundTransform.localScale;
            _backgroundTransform.localScale = new Vector3(size.x, 55, size.z);

            _abilityParam[0].Show(false);
        }        
    }

    void GameStateHasChanged(GameStates gameState, EventArgs e)
    {
        // On GameOver, Reset or StageOver the panel returns to the position saved in Start.
        if (gameState == GameStates.GameOver ||
            gameState == GameStates.Reset ||
            gameState == GameStates.StageOver)
            transform.position = startPosition;
    }

	private void ModFieldValueHasChanged(System.Object sender, EventArgs e)
	{
		// Only gold changes go on to refresh the upgrade button; other modifier fields are
		// ignored.
		ModifierField field = ((ModifierFieldChangeEventArgs)e).field;
		
		if ((null != field) && (ModifierFieldTypes.Gold == field.modType))
			UpdateAvailableCards(field.modValue);
	}
	
	/// <summary>
	/// Re-checks the next upgrade against the new gold amount. The splash plays only on the change
	/// from unaffordable to affordable, detected by the collider still being off: with cost 100,
	/// gold going from 90 to 110 plays it once, and a later rise to 130 does not. Prices here are
	/// truncated to int.
	/// </summary>
	protected void UpdateAvailableCards(float money)
	{
		if (null != alteringTower)
		{
			BaseUpgradeEntity upgradeEntity = alteringTower.GetNextUpgrade();
			
			if ((null != upgradeEntity) && (!alteringTower.IsMaxUpgradeLevel()))
			{
				Modifier saleModifier = upgradeEntity.modifierComponent.currentModifier;
				
				// An upgrade with no gold field leaves the button exactly as it was.
				if (saleModifier.HasModifierField(ModifierFieldTypes.Gold))
				{
					float cost = Mathf.Abs(saleModifier.GetFieldByType(ModifierFieldTypes.Gold).modValue);
					
					if (cost <= money)
					{
						if (!_upgradeButtonCollider.enabled && null != _splash)
							_splash.Play(true);
						
						_upgradeButtonCollider.enabled = true;
						_upgradePrice.text = ((int)cost).ToString();
						DarkIconSprite(false);
					}
					else
					{
						_upgradeButtonCollider.enabled = false;
						_upgradePrice.text = ((int)cost).ToString();
						DarkIconSprite(true);
					}
					
					_upgradeBackgroundSprite.enabled = true;
					//x4 if first upgrade success
					if (alteringTower.UpgradeLevel < 0)
						_upgradeBackgroundSprite.spriteName = "x2";
					else
						_upgradeBackgroundSprite.spriteName = "x4";
					
					_upgradePrice.enabled = true;
				}
			}
			else
			{
				// No next upgrade or max level reached: collider, price and x2/x4 badge are all
				// turned off.
				_upgradeButtonCollider.enabled = false;
				_upgradePrice.enabled = false;
				_upgradeBackgroundSprite.enabled = false;
			}
		}
	}
	
	/// <summary>
	/// Dimming halves red, green and blue of the badge but only red and green of the price, keeping
	/// alpha; a white price (1,1,1,1) becomes (0.5,0.5,1,1), a blue tint.
	/// </summary>
	private void DarkIconSprite(bool dark)
	{
		Color tempIconColor = _defaultIconColor;
		Color tempPriceColor = _defaultUpgradePriceColor;
		
		if (dark)
		{
			tempIconColor.r *= 0.5f;
			tempIconColor.g *= 0.5f;
			tempIconColor.b *= 0.5f;
			
			tempPriceColor.r *= 0.5f;
			tempPriceColor.g *= 0.5f;
		}
		
		_upgradeBackgroundSprite.color = tempIconColor;
		_upgradePrice.color = tempPriceColor;
	}

    /// <summary>
    /// Swaps the sell icon and price for the lock sprite when dark, and back when not.
    /// </summary>
    private void DarkSellIconSprite(bool dark)
    {
        if (dark)
        {
            _sellIcon.enabled = false;
            _lockSprite.enabled = true;
            _sellPrice.enabled = false;
        }
        else
        {
            _sellIcon.enabled = true;
            _sellPrice.enabled = true;
            _lockSprite.enabled = false;
        }
    }
}
