/*
 * Shows the player's achievements in two paged grids, toggled by the switchAll checkbox: an "All"
 * list of achievements with no level prerequisite, and a "Levels" list of level-bound ones.
 * Positioning sorts the profile's achievements by SortIndex, fills each list with placeholder
 * objects and builds the first pages. After that, PositionNeeded builds a page and its neighbours
 * on demand through GeneratePage, tracked by per-item generated flags. Paging state (_currentPage
 * plus a saved page for the hidden list) drives the dots from InitListing and ActivateListing, the
 * arrows in ArrowContr and the completion bar in InitPercentage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using com.fenbenix.td.achieve;
using com.fenbenix.td.gui;

public class AchievesPanelController : MonoBehaviour
{
    public GameObject AchieveItemPrefab;
    public GameObject AchieveCirclePagePrefab;
    public GameObject AchieveLevelTitlePrefab;
    private SliderPercentageController sliderPercentageController;

    public UIPanelController	 uiPanelController;
    public UIButtonController    rightBtn;
    public UIButtonController    leftBtn;

    public UIImageCheckbox        switchAll;
    public UIImageCheckbox        switchLevels;

    public UIGrid                 allGridPanel;
    public UIGrid                 levelsGridPanel;

    public ListSlide2             listSlideAll;
    public ListSlide2             listSlideLevels;

    // for title tutorial
    public BoxCollider 			  allPanelDrag;
    public BoxCollider 			  levelsPanelDrag;

    /// <summary>
    /// Aspect ratio (4:3) below which the whole panel is shrunk; minScale is the smallest scale it
    /// is shrunk to.
    /// </summary>
    private const float minAspect = 1.33333f;
    private const float minScale  = 0.7f;

    /// <summary>
    /// Vertical local position of the page dots; Position4iPhone raises it to -600.
    /// </summary>
    private int circlePageY = -610;


    /// <summary>
    /// One flag per item slot, set true once GeneratePage has replaced the placeholder; the flag at
    /// a page's first index stands for the whole page.
    /// </summary>
    private List<bool> generatedAllPanels;
    private List<bool> generatedLevelsPanels;


    /// <summary>
    /// Every achievement paired with its SortIndex, then sorted; _tempAllAchievs keeps the
    /// non-level ones paired with their position in this sorted list.
    /// </summary>
    private List<KeyValuePair<Achieve, int>> _tempAchievs = new List<KeyValuePair<Achieve, int>>();
    private List<KeyValuePair<Achieve, int>> _tempAllAchievs = new List<KeyValuePair<Achieve, int>>();

    /// <summary>
    /// Set when a drag changes page and cleared by EventHadleOn; while it is set, further drags are
    /// ignored.
    /// </summary>
    bool blockSlide;

    /// <summary>
    /// Page offsets for the grid tweens, stored as from/to pairs: entry 2i is page i's x and entry
    /// 2i+1 is the next page's x.
    /// </summary>
    ArrayList tweenAllArr;
    ArrayList tweenLevelsArr;

    TweenPosition allPanelAnim;
    TweenPosition levelsPanelAnim;

    /// <summary>
    /// AchieveSL of each All item, parallel by index to achievesItemList, used for the completion
    /// bar and the refresh on activation.
    /// </summary>
    ArrayList     achieveItemSLs;


    /// <summary>
    /// Item slots for each list: a placeholder UnityEngine.Object until GeneratePage stores the
    /// AchieveItemController there; the slot count sets the number of pages.
    /// </summary>
    ArrayList     achievesItemList;
    ArrayList     levelsAchievesItemList;

    /// <summary>
    /// Page-dot controllers for the list currently shown, destroyed and rebuilt by every
    /// InitListing call.
    /// </summary>
    ArrayList     listingItemList;

    /// <summary>
    /// AchieveSL of the level achievements in on-screen order, used for the Levels completion bar.
    /// </summary>
    ArrayList     _tempListLevelAchievs = new ArrayList();

    private List<KeyValuePair<Achieve, int>> _tempLevelAchievs = new List<KeyValuePair<Achieve, int>>();

    /// <summary>
    /// Either "All" or "Levels"; PositionNeeded and GeneratePage compare against these exact
    /// strings.
    /// </summary>
    string _currentList;

    /// <summary>
    /// Page of the visible list; _currAllPage and _currLevelsPage keep the page of whichever list
    /// is hidden, so it is restored on switching back.
    /// </summary>
    int _currentPage    = 0;

    int _currAllPage   = 0;
    int _currLevelsPage = 0;

    /// <summary>
    /// Page count of the visible list, set by InitListing and used as the upper bound for drags and
    /// arrows.
    /// </summary>
    int listCount;

    private UISlicedSprite blackPan;
    Camera mainCamera;

    /// <summary>
    /// Last aspect handled, so the scale is recomputed only when the aspect actually changes.
    /// </summary>
    float oldAspect;

    private void Awake()
    {
        mainCamera = Camera.main;

        // UpdatePanelSize needs mainCamera, so the camera is fetched first; Update repeats the
        // check every frame.
        UpdatePanelSize();

        // Each activation refreshes the listing, the bar and the items already built; the pad
        // helper is shown once the panel is active and hidden as soon as deactivation starts.
        uiPanelController.EventStartActivating += new EventHandler(OnStartActivating);
        uiPanelController.EventActivated       += ShowPadHelper;
        uiPanelController.EventStartDeactivating += HidePadHelper;

        sliderPercentageController = gameObject.GetComponentInChildren<SliderPercentageController>();

        achievesItemList   = new ArrayList();
        achieveItemSLs     = new ArrayList();

        levelsAchievesItemList  = new ArrayList();
        listingItemList         = new ArrayList();

        _tempListLevelAchievs   = new ArrayList();
        _tempLevelAchievs       = new List<KeyValuePair<Achieve, int>>();
        _tempAchievs            = new List<KeyValuePair<Achieve, int>>();

        _tempAllAchievs         = new List<KeyValuePair<Achieve, int>>();

        rightBtn.Click += new EventHandler(HandleArrowClick);
        leftBtn.Click  += new EventHandler(HandleArrowClick);

        listSlideAll.MoveByItself     = true;
        listSlideLevels.MoveByItself  = true;

        switchAll.IsCheckedChanged += new EventHandler(HandleSwitchAllIsCheckedChanged);

        // The panel starts on the All list, which matches the drag colliders enabled below.
        _currentList = "All";

        // for title tutorial
        if(allPanelDrag != null && levelsPanelDrag != null)
        {
			allPanelDrag.enabled    = true;
			levelsPanelDrag.enabled = false;
        }

        allPanelAnim        = allGridPanel.gameObject.GetComponent<TweenPosition>();
        levelsPanelAnim     = levelsGridPanel.gameObject.GetComponent<TweenPosition>();

        // Places each checkbox's check image to the left of its label: label x minus the label's
        // scaled width minus a 30-unit gap, keeping y and z.
        switchAll.gameObject.GetComponent<UIImageCheckboxSettings>().target.transform.localPosition = new Vector3(switchAll.label.transform.localPosition.x - switchAll.label.relativeSize.x * switchAll.label.transform.localScale.x - 30,
                                                                                                                    switchAll.gameObject.GetComponent<UIImageCheckboxSettings>().target.transform.localPosition.y,
                                                                                                                    switchAll.gameObject.GetComponent<UIImageCheckboxSettings>().target.transform.localPosition.z);
        switchLevels.gameObject.GetComponent<UIImageCheckboxSettings>().target.transform.localPosition = new Vector3(switchLevels.label.transform.localPosition.x - switchLevels.label.relativeSize.x * switchLevels.label.transform.localScale.x - 30,
                                                                                                                    switchLevels.gameObject.GetComponent<UIImageCheckboxSettings>().target.transform.localPosition.y,
                                                                                                                    switchLevels.gameObject.GetComponent<UIImageCheckboxSettings>().target.transform.localPosition.z);

        blockSlide = false;

        listSlideAll.SlideLeftEvent    += DragLeft;
        listSlideAll.SlideRightEvent   += DragRight;

        listSlideLevels.SlideLeftEvent += DragLeft;
        listSlideLevels.SlideRightEvent+= DragRight;

        // Positioning must fill the item lists before InitListing counts their pages.
        Positioning();

        InitListing(achievesItemList, 10);
        InitPercentage(achieveItemSLs);

        // Page-0 target for the Levels grid tween, the same value the switch handler uses when the
        // Levels list is left on page 0.
        levelsPanelAnim.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].to = new Vector3(-16,   -22, 0);

        // The circlePageY set here only affects dots made by later InitListing calls, because the
        // first set was built above.
        if(Platforms.LessThen768)
        {
        	Position4iPhone();
        }
    }

	void Update()
	{
		UpdatePanelSize();
	}

	/// <summary>
	/// Shrinks the panel uniformly on screens narrower than minAspect: scale = aspect / minAspect
	/// clamped to [minScale, 1]. A 5:4 screen (1.25) gives about 0.94, and 0.9 would give 0.675,
	/// which is raised to 0.7. Wider screens reset the scale to one.
	/// </summary>
	void UpdatePanelSize()
	{
		if(mainCamera != null)
		{
			float aspect = mainCamera.aspect;

			if(aspect < minAspect)
			{
				if(aspect != oldAspect)
				{
					float scale = aspect / minAspect;

					scale = Mathf.Clamp(scale, minScale, 1f);

					transform.localScale = new Vector3(scale, scale, scale);

					oldAspect = aspect;
				}
			}
			else if(transform.localScale != Vector3.one)
			{
				transform.localScale = Vector3.one;

				oldAspect = aspect;
			}
		}
	}

	/// <summary>
	/// Undoes ShowPadHelper; the helper key string must match the one passed there.
	/// </summary>
	private void HidePadHelper(object sender, EventArgs e)
	{
		BackButtonsController.Instance._backButton.KeysForClick = null;
		MessageBoxManager.Instance.HidePadHelper("AchievesPanelController");
	}

	private void ShowPadHelper(object sender, EventArgs e)
	{
		// While the panel is active, the back button also answers the gamepad B button.
		BackButtonsController.Instance._backButton.KeysForClick = new ControllerButtons[] { ControllerButtons.BUTB };
		MessageBoxManager.Instance.ShowPadHelper("AchievesPanelController", GamePadHelpController.GetConfigAchievements(),
		MessageBoxManager.PadHelpPriorities.Top, true);
	}

    /// <summary>
    /// Small-screen layout: shifts the panel and raises the page dots.
    /// </summary>
    void Position4iPhone()
    {
        transform.localPosition = new Vector3( 2, 7, 0 );
        circlePageY = -600;
    }

    /// <summary>
    /// Ends a page transition: unlocks the UI camera, allows drags again and builds the current
    /// page and its neighbours if they are still missing.
    /// </summary>
    void EventHadleOn()
    {
        GUIUtils.UnLockUICamera();
        blockSlide = false;
        PositionNeeded( _currentPage, _currentList );
    }

    /// <summary>
    /// Switches between the two lists. Any iTween still running on either grid is destroyed, paging
    /// is unblocked and that grid snaps to its tween container's start point. The list being left
    /// gets its tween target set to its current page's x and plays; then the pages are swapped, and
    /// the dots, bar and drag colliders follow the new list.
    /// </summary>
    void HandleSwitchAllIsCheckedChanged (object sender, EventArgs e)
    {
        if(allGridPanel.gameObject.GetComponent<iTween>() != null)
        {
            Destroy(allGridPanel.gameObject.GetComponent<iTween>());
            EventHadleOn();
            allGridPanel.gameObject.transform.localPosition = allGridPanel.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].from;
        }

        if(levelsGridPanel.gameObject.GetComponent<iTween>() != null)
        {
            Destroy(levelsGridPanel.gameObject.GetComponent<iTween>());
            EventHadleOn();
            levelsGridPanel.gameObject.transform.localPosition = levelsGridPanel.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].from;
        }

        if ( ( sender as UIImageCheckbox ).isChecked )
        {
            //all
            if(_currentPage > 0)
            {
                // For page 2 this reads the to entry of page 1, (1)*-896 - 896 - 16 = -1808, which
                // is page 2's own offset; page 0 has no earlier entry, hence the fixed value.
                levelsPanelAnim.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].to     = (Vector3)tweenLevelsArr[(_currentPage - 1) * 2 + 1];
            }
            else
            {
                levelsPanelAnim.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].to     = new Vector3(-16,   -22, 0);
            }

            levelsPanelAnim.gameObject.GetComponent<UITweenContainer>().Play(true, null);

            // The page is swapped before InitListing, because InitListing ends by highlighting the
            // dot of _currentPage.
            _currLevelsPage = _currentPage;
            _currentPage    = _currAllPage;
            _currentList    = "All";

            InitListing(achievesItemList, 10);
            InitPercentage(achieveItemSLs);

            allPanelDrag.enabled    = true;
            levelsPanelDrag.enabled = false;
        }
        else
        {
            //levels
            if(_currentPage > 0)
            {
                allPanelAnim.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].to    = (Vector3)tweenAllArr[(_currentPage - 1) * 2 + 1];
            }
            else
            {
                allPanelAnim.gameObject.GetComponent<UITweenContainer>().vector3Tweens[0].to    = new Vector3(-16  , 0, 0);
            }
            allPanelAnim.gameObject.GetComponent<UITweenContainer>().Play(true, null);

            _currAllPage = _currentPage;
            _currentPage = _currLevelsPage;

            _currentList = "Levels";

            InitListing(levelsAchievesItemList, 8);
            InitPercentage(_tempListLevelAchievs);


            // for title tutorial
            allPanelDrag.enabled    = false;
            levelsPanelDrag.enabled = true;
        }

        ArrowContr();
    }


    /// <summary>
    /// Advances one page unless it is on the last page or a transition is pending; blockSlide then
    /// stays set until EventHadleOn runs.
    /// </summary>
    void DragRight (object sender, EventArgs e)
    {
        if(!blockSlide && _currentPage + 1 < listCount)
        {
            blockSlide = true;
            _currentPage++;
            ActivateListing( _currentPage );

            ArrowContr();
        }
    }
    /// <summary>
    /// Mirror of DragRight, stopping at page 0.
    /// </summary>
    void DragLeft (object sender, EventArgs e)
    {
        if(!blockSlide && _currentPage > 0)
        {
            blockSlide = true;
            _currentPage--;
            ActivateListing( _currentPage );

            ArrowContr();
        }
    }


    /// <summary>
    /// Arrow handler for whichever list is visible; the two buttons are told apart by their object
    /// names. The page changes only when the list slide reports it moved, and ArrowContr disables
    /// the arrow at either end.
    /// </summary>
    void HandleArrowClick (object sender, EventArgs e)
    {
        ListSlide2 list = listSlideAll;
        if(!switchAll.isChecked)
        {
            list = listSlideLevels;
        }


        list.EnableListSlide();

        if( ( sender as UIButtonController ).name == "RightButton" && list.SlideRight())
            _currentPage++;
        if( ( sender as UIButtonController ).name == "LeftButton" && list.SlideLeft())
            _currentPage--;

        ActivateListing( _currentPage );

        ArrowContr();
    }

    void TweenFinished(TweenPosition tween)
    {
    }

    void Positioning()
    {
        _tempAchievs.Clear();

        _tempAllAchievs.Clear();
        _tempLevelAchievs.Clear();

        _tempListLevelAchievs.Clear();

        foreach( Achieve achieve in ProfileManager.Instance.Profile.Achieves.Values )
        {
            _tempAchievs.Add( new KeyValuePair<Achieve, int>( achieve, achieve.Params.SortIndex ) );
        }

        _tempAchievs.Sort( Compare );


        // Achievements with no level prerequisite go to All in sort order, and their AchieveSL and
        // placeholder are added in step; all others are collected for Levels and sorted again by
        // SortIndex.
        for( int i = 0; i < _tempAchievs.Count; i++ )
        {
            Achieve a = _tempAchievs[i].Key;
            if( string.IsNullOrEmpty( a.Params.LevelEqualsPrerequisite ) )
            {
                _tempAllAchievs.Add( new KeyValuePair<Achieve, int>( a, i ) );

                achieveItemSLs.Add( a.Params.AchieveSL );
                achievesItemList.Add(new UnityEngine.Object());
            }
            else
            {
                _tempLevelAchievs.Add( new KeyValuePair<Achieve, int>( a, a.Params.SortIndex ) );
            }
        }

        _tempLevelAchievs.Sort( Compare );

        int chains = _tempLevelAchievs.Count; // chains
		int size = 4;//chain size
		int sizeInRow = 8;// size in row
		bool initialized = true;

		// Reorders each block of eight sorted level achievements so the even indices come first
		// and the odd ones after: display slots 0..7 take sorted indices 0,2,4,6,1,3,5,7. In the
		// last partial block, size becomes half its length; with 20 chains, slots 16..19 take
		// 16,18,17,19.
		for(int i=0; i < chains; i++)
		{
			// True from the first index of the last partial block on; the initialized flag keeps
			// size at the value computed there.
			if( i / sizeInRow == chains / sizeInRow )
            {
				if(initialized)
				{
					size = (chains - i)/2;
					initialized = false;
				}
            }

			int inner = 0;

			if(i % sizeInRow < size)
			{
				inner = (i%sizeInRow)*2;
			}
			else
			{
				inner = ((i%sizeInRow)%size)*2 + 1;
			}

			inner += sizeInRow * (i/sizeInRow);

            // The mapping is the same as in GeneratePage's Levels branch, so this list follows the
            // on-screen order.
            AchieveSL itemSL = _tempLevelAchievs[inner].Key.Params.AchieveSL;
			_tempListLevelAchievs.Add(itemSL);

            //ДОБАВЛЯЕМ ПУСТУЮ КАРТОНКУ
            levelsAchievesItemList.Add(new UnityEngine.Object());
        }

        generatedAllPanels    = new List<bool>(achieveItemSLs.Count);
        generatedLevelsPanels = new List<bool>(_tempLevelAchievs.Count);

        // Both loops run to Count inclusive, which gives one more flag than items, so
        // PositionNeeded can read the flag at Count when a page starts exactly at the end.
        for ( int i = 0; i <= achieveItemSLs.Count; i++)
        {
            generatedAllPanels.Add(false);
        }
        for ( int i = 0; i <= _tempLevelAchievs.Count; i++)
        {
            generatedLevelsPanels.Add(false);
        }

        // Initialization
        PositionNeeded(0, "All");
		PositionNeeded(0, "Levels");
    }


    /// <summary>
    /// Builds the pages before, at and after curPage of the named list if they are not built yet.
    /// Only a page's first flag is checked, and start indices from 0 up to the item count are
    /// accepted. With 23 All items, page 2 builds items 20..22 because GeneratePage clamps the end,
    /// and page -1 is skipped.
    /// </summary>
    void PositionNeeded( int curPage, string curList )
    {
        List<bool> genPanels = new List<bool>();
        ArrayList itemsList  = new ArrayList();

        int itemsCountPerPage = 0;

        if(curList == "All")
        {
            genPanels = generatedAllPanels;
            itemsList = achievesItemList;
            itemsCountPerPage = 10;
        }
        else if (curList == "Levels")
        {
            genPanels = generatedLevelsPanels;
            itemsList = levelsAchievesItemList;
            itemsCountPerPage = 8;
        }

        for (int i = -1; i <= 1; i++)
        {
            if ((curPage + i) * itemsCountPerPage >= 0 && (curPage + i) * itemsCountPerPage <= itemsList.Count)
            {
                if(!genPanels[(curPage + i) * itemsCountPerPage])
                    GeneratePage((curPage + i) * itemsCountPerPage, (curPage + i + 1) * itemsCountPerPage, curList);
            }
        }
    }


    /// <summary>
    /// Replaces placeholders _from through _to-1 of the named list with instantiated item prefabs
    /// under the matching grid, then repositions that grid; _to is first clamped to the list
    /// length.
    /// </summary>
    void GeneratePage(int _from, int _to, string curList)
    {
        //Позиционируем Ачивы по стандартному порядку
        if( curList == "All" )
        {
            if(_to > _tempAllAchievs.Count)
            {
                _to = _tempAllAchievs.Count;
            }
            for(int i = _from; i < _to;i++)
            {
                Achieve achieve = _tempAllAchievs[i].Key;

                AchieveItemController control = ((GameObject)Instantiate(AchieveItemPrefab)).GetComponentInChildren<AchieveItemController>();

                control.transform.parent        = allGridPanel.transform;
                control.transform.localScale    = new Vector3(1f, 1f, 1f);
                control.transform.localPosition = new Vector3(0, 0, -5);

                // Cell size comes from the first item, with a 52-unit horizontal gap; index 0 is
                // built when page 0 is, which Positioning does first.
                if(i==0)
                {
                    allGridPanel.cellWidth = control.bg_inactive.transform.localScale.x + 52;
                    allGridPanel.cellHeight = control.bg_inactive.transform.localScale.y;
                }

                // Removes any UIPanel the prefab carries, so the item draws through the grid's
                // panel.
                if( control.GetComponent<UIPanel>() != null)
                {
                    Destroy( control.GetComponent<UIPanel>() );
                }

                control.InitWithAchievment( achieve, achieve.Completed );

                // Progress text is shown only for achievements needing more than one step.
                if( achieve.Params.AchieveSL.targetCount > 1 )
                {
                    control.StringLevel = achieve.Params.ProgressString;
                }

                achievesItemList[i] = control;
                generatedAllPanels[i] = true;
            }
            allGridPanel.Reposition();
        }
        else if (curList == "Levels")
        {//Позиционируем Ачивы по цепочкам-столбикам (2 похожих, 1 инорода и т.д)
            if(_to > _tempLevelAchievs.Count)
            {
                _to = _tempLevelAchievs.Count;
            }
			// Uses the same slot-to-index mapping as Positioning, with local state recomputed on
			// each call; since a call from PositionNeeded covers one page of eight, the last
			// block's size is found at its first index.
			int chains = _tempLevelAchievs.Count; // chains
			int size = 4;//chain size
			int sizeInRow = 8;// size in row
			bool initialized = true;

            int currentChain = 0;
            int currentPos = 0;

            bool repetitionNotFirst = false;

			for(int i=_from; i < _to; i++)
			{
				//если это первый проход, то рассчитываем размер цепи остатка, так, чтобы заполнить все
				//колонки
                if( i / sizeInRow == chains / sizeInRow )
                {
                    if(initialized)
                    {
                        size = (chains - i)/2;
                        initialized = false;
                    }
                }

				//вычисляем какую позицию нужно отобразить
				int inner = 0;

				if(i % sizeInRow < size)
				{
					inner = (i%sizeInRow)*2;
				}
				else
				{
					inner = ((i%sizeInRow)%size)*2 + 1;
				}

				inner += sizeInRow * (i/sizeInRow);


				//проверяем на заполненность пустыми ачивками
				//если мы не с первого прохода, то заменяем оставшиеся места на пустые ачивки
				//тк в соседней колонке последний элемент меньше нашего
                if( !initialized && i%sizeInRow >= size && !repetitionNotFirst)
                {
                    // Only once, at the first second-half slot of the last partial block, adds 4 -
                    // size blank items (the prefab with its children destroyed), so the second
                    // half starts after four cells as on a full page; with size 2, two blanks are
                    // added.
                    for(int k = 0; k < 4 - size; k++)
                    {
                        AchieveItemController control1 = ((GameObject)Instantiate(AchieveItemPrefab)).GetComponentInChildren<AchieveItemController>();

                        control1.transform.parent = levelsGridPanel.transform;
                        control1.transform.localScale                = new Vector3(1f, 1f, 1f);
                        control1.transform.localPosition = new Vector3(0, 0, -5);

                        foreach( Transform t    in control1.transform )
                        {
                            GameObject.Destroy( t.gameObject );
                        }
                    }

                    repetitionNotFirst = true;
                }

                AchieveSL itemSL = _tempLevelAchievs[inner].Key.Params.AchieveSL;

                AchieveItemController control = ((GameObject)Instantiate(AchieveItemPrefab)).GetComponentInChildren<AchieveItemController>();

                control.transform.parent        = levelsGridPanel.transform;
                control.transform.localScale    = new Vector3(1f, 1f, 1f);
                control.transform.localPosition = new Vector3(0, 0, -5);

                if( i == 0 )
                {
                    levelsGridPanel.cellWidth = control.bg_inactive.transform.localScale.x + 52;

                    // Level rows use a fixed 130-unit height instead of the item's own.
                    levelsGridPanel.cellHeight = 130;
                }

                if( control.GetComponent<UIPanel>() != null)
                {
                    Destroy( control.GetComponent<UIPanel>() );
                }

                // The achievement is looked up by key in the profile, not taken from
                // _tempLevelAchievs.
                Achieve achieve = ProfileManager.Instance.Profile.Achieves[itemSL.key];

                control.InitWithAchievment( achieve, achieve.Completed );

				//позиционирование пометок об уровнях
				int parts = sizeInRow/2;
				// currentPos counts the items placed in the current chain, and currentChain steps
				// each time chainsInThisRow items are placed; titles go on odd chains. On a full
				// page, slots 0..3 form chain 0 and slots 4..7 chain 1, so the second half gets
				// the level titles.
				int chainsInThisRow = parts;
				//если чейн последний, то корректируем количество цепочек в ряду
				if(i >= chains - parts)
				{
					// Near the end, a chain holds half the remainder: 20 chains leave 4, giving 2
					// per chain, so of slots 16..19 the last two get titles.
					int remainder = chains % sizeInRow;
					chainsInThisRow = remainder/2;
					//если последнее число одно, то пишем на нем, а не на 0м элементе
					if(currentPos == parts)
					{
						currentPos = chainsInThisRow;
					}
				}

				//как только отобразили все элементы столбца - прыгаем на другую строчку
				if(currentPos == chainsInThisRow)
				{
					currentPos = 0;
					currentChain++;
				}
				currentPos++;

				//рисуем на первой строчке и после пустого столбика
				if((currentChain % 2 != 0))
                {
                    // Hard-mode achievements get the localized level name followed by the
                    // localized heroic suffix; others get the level name alone.
                    if ( GameModesExpansions.IsHard( achieve.Params.ModeEqualsPrerequisite ) )
                    {
                        control.SetLevelTitle( string.Format( "{0} {1}", Localization.instance.Get(
                                ResourceManager.Instance.Levels.GetLevelWithKey(
                                    achieve.Params.LevelEqualsPrerequisite,
                                    achieve.Params.ModeEqualsPrerequisite ).name ),
                                Localization.instance.Get( "#HEROIC_S" ) ) );
                    }
                    else
                    {
                        control.SetLevelTitle( Localization.instance.Get(
                                ResourceManager.Instance.Levels.GetLevelWithKey(
                                    achieve.Params.LevelEqualsPrerequisite,
                                    achieve.Params.ModeEqualsPrerequisite ).name ) );
                    }
				}
				levelsAchievesItemList[i] = control;
				generatedLevelsPanels[i] = true;
			}
            levelsGridPanel.Reposition();
        }
    }

    /// <summary>
    /// Sets the arrows for _currentPage: left is disabled on page 0, and right once no next page
    /// exists within listCount. A button is hidden only if it was still enabled, and enabling it
    /// also restores an opaque white background.
    /// </summary>
    void ArrowContr()
    {
        if(_currentPage == 0)
        {
            if (leftBtn.IsEnabled)leftBtn.IsVisible = false;
            leftBtn.IsEnabled = false;
        }
        else
        {
            leftBtn.IsEnabled = true;
            leftBtn.IsVisible = true;
            leftBtn.background.color = new Color(1f, 1f, 1f, 1f);
        }

        if(_currentPage+1 < listCount )
        {
            rightBtn.IsEnabled = true;
            rightBtn.IsVisible = true;
            rightBtn.background.color = new Color(1f, 1f, 1f, 1f);
        }
        else
        {
            if (rightBtn.IsEnabled)rightBtn.IsVisible = false;
            rightBtn.IsEnabled = false;
        }
    }

    /// <summary>
    /// Rebuilds the page dots for a list: it destroys the old dots, sets listCount to Count /
    /// itemsPerPage rounded up, and places the dots 30 units apart centred on x 0. With 23 items
    /// and 10 per page, that gives 3 pages at x -30, 0 and 30. It also refills both tween tables
    /// (pages 896 units apart, y 0 for All and -16 for Levels) and highlights the current page.
    /// </summary>
    void InitListing( ArrayList _currentList, int itemsPerPage )
    {
        //first we clear all
        for( int i = 0; i < listingItemList.Count; i++)
        {
            Destroy( ( ( AchieveCirclePageController )listingItemList[i] ).gameObject );
        }

        listingItemList.Clear();

        listCount = _currentList.Count/itemsPerPage;
        if(listCount*itemsPerPage < _currentList.Count)
        {
            listCount++;
        }

        int offsetX = (listCount - 1)*30;
        for( int i = 0; i < listCount; i++)
        {
            AchieveCirclePageController circle = ((GameObject)Instantiate(AchieveCirclePagePrefab)).GetComponent<AchieveCirclePageController>();

            // Dots hang two levels above the All grid, whichever list is shown.
            circle.transform.parent = allGridPanel.transform.parent.transform.parent.transform;
            circle.transform.localScale          = new Vector3(1f, 1f, 1f);
            circle.transform.localPosition       = new Vector3( 0 - offsetX/2 + i * 30, circlePageY, 0 );

            listingItemList.Add( circle );
        }


        tweenAllArr = new ArrayList (listCount * 2);
        for( int i = 0; i < listCount; i++)
        {
            Vector3 from = new Vector3(i * -896 - 16, 0, 0);
            Vector3 to = new Vector3(i * -896 + (-896) - 16, 0, 0);

            tweenAllArr.Add(from);
            tweenAllArr.Add(to);
        }

        tweenLevelsArr = new ArrayList (listCount * 2);
        for( int i = 0; i < listCount; i++)
        {
            Vector3 from = new Vector3(i * -896 - 16, -16, 0);
            Vector3 to = new Vector3(i * -896 + (-896) - 16, -16, 0);
            tweenLevelsArr.Add(from);
            tweenLevelsArr.Add(to);
        }

        ActivateListing( _currentPage );
    }

    /// <summary>
    /// Deactivates every dot, then activates the one at index count; an index out of range leaves
    /// all dots inactive.
    /// </summary>
    void ActivateListing( int count )
    {
        for( int i = 0; i < listingItemList.Count; i++)
        {
            ( ( AchieveCirclePageController )listingItemList[i] ).Deactivate();
        }
        if(listingItemList.Count > 0 && count < listingItemList.Count)
        {
            ((AchieveCirclePageController)listingItemList[count]).Activate();
        }
    }

    /// <summary>
    /// Looks up each AchieveSL's achievement in the profile and counts the completed ones, showing
    /// completed/total on the label and completed / total on the bar; 3 of 12 gives "3/12" and
    /// 0.25. The bar is written only when the count rises, so an empty list shows "0/0" without
    /// dividing by zero.
    /// </summary>
    void InitPercentage( ArrayList _tempArr )
    {
        int total = _tempArr.Count;

        int completed = 0;

        sliderPercentageController.LabelText = completed.ToString() + "/" + total.ToString();
        sliderPercentageController.ProgressValue = 0f;

        for( int i = 0; i < total; i++)
        {
            Achieve achieve = ProfileManager.Instance.Profile.Achieves[((AchieveSL)_tempArr[i]).key];
            if( achieve.Completed )
            {
                completed++;

                sliderPercentageController.ProgressValue = (float)completed / (float)total;

                sliderPercentageController.LabelText = completed.ToString() + "/" + total.ToString();
            }
        }
    }

    /// <summary>
    /// Same count for an AchieveSL array instead of an ArrayList.
    /// </summary>
    void InitPercentage(AchieveSL[] _tempArr)
    {
        int total = _tempArr.Length;

        int completed = 0;

        sliderPercentageController.LabelText = completed.ToString() + "/" + total.ToString();
        sliderPercentageController.ProgressValue = 0f;

        for( int i = 0; i < total; i++)
        {
            Achieve achieve = ProfileManager.Instance.Profile.Achieves[_tempArr[i].key];
            if(achieve.Completed)
            {
                completed++;

                sliderPercentageController.ProgressValue = (float)completed / (float)total;

                sliderPercentageController.LabelText = completed.ToString() + "/" + total.ToString();
            }
        }
    }

    /// <summary>
    /// Orders ascending by SortIndex; equal indices compare as 0, and List.Sort is not stable, so
    /// the relative order of ties is not fixed.
    /// </summary>
    static int Compare( KeyValuePair<Achieve, int> a, KeyValuePair<Achieve, int> b )
    {
        if( a.Key.Params.SortIndex > b.Key.Params.SortIndex )
            return 1;

        if( a.Key.Params.SortIndex < b.Key.Params.SortIndex )
            return -1;

        return 0;
    }

    /// <summary>
    /// Runs each time the panel starts activating. It rebuilds the dots and the bar for the visible
    /// list, then reloads the completion and progress text of every All item already built. Level
    /// items are not reloaded here.
    /// </summary>
    private void OnStartActivating(object sender, EventArgs e)
    {
        if (switchAll.isChecked)
        {
            this.InitListing(achievesItemList, 10);
            this.InitPercentage(achieveItemSLs);
        }
        else
        {
            this.InitListing(levelsAchievesItemList, 8);
            this.InitPercentage(_tempListLevelAchievs);
        }

        // achievesItemList, achieveItemSLs and generatedAllPanels share indices, since Positioning
        // fills them together.
        for (int i = 0, count = achievesItemList.Count; i < count; ++i)
        {
            Achieve achieve = ProfileManager.Instance.Profile.Achieves[((AchieveSL) achieveItemSLs[i]).key];
            if (this.generatedAllPanels[i])
            {
                ((AchieveItemController)achievesItemList[i]).Reload(achieve.Completed);

                if (achieve.Params.AchieveSL.targetCount > 1)
                {
                    ((AchieveItemController)achievesItemList[i]).StringLevel = achieve.Params.ProgressString;
                }
            }
        }

        this.ArrowContr();
    }
}
