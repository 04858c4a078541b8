/*
 * Runs a scrollable level-select map. It gathers level points and random-level satellites from the
 * scene hierarchy, fills them with profile statistics for normal or hard mode, and scrolls a
 * draggable panel to bring a chosen point into view. SetLevelStatistics sets each point's
 * visibility and queues points to reveal. Update then advances each queued point's status one step
 * and plays a reveal coroutine. Scrolls and queued points are kept in a shared set, and
 * FinishedTween fires when that set empties. A gamepad moves a separate selection by stick
 * direction and presses it with button A. Awake must run before SetLevelStatistics.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using com.fenbenix.td.model;
using com.fenbenix.td.core;
using com.fenbenix.td.utils;

public class LevelSelectMap : MonoBehaviour
{
    /// <summary>
    /// Inspector pair of a slot key and a transform. Awake copies these pairs into
    /// _randomLevelPosDict, and a repeated key makes Dictionary.Add throw there.
    /// </summary>
    [Serializable]
    public class RandomLevelPos
    {
        public string key;
        public Transform transform;

        public RandomLevelPos(string key, Transform tr)
        {
            this.key = key;
            this.transform = tr;
        }
    }

    /// <summary>
    /// Awake resets this to false. Once it is set to true, the next Update consumes the queued new
    /// points.
    /// </summary>
    public bool canShowNewPoints;

    public UISprite background;
    public BoxCollider outlineBox;
    public UIDragPanelContents dragPanelContents;

    public RandomLevelController normalRandom;
    public RandomLevelController mediumRandom;
    public RandomLevelController hardRandom;
    public RandomLevelController survivalRandom;
    public RandomLevelPos[] randomLevelPositions;

    public float dif = 2f;
    /// <summary>
    /// Seconds spent scrolling to each revealed point. Clicks, pad moves and OpenLevelWindow scroll
    /// in half this time.
    /// </summary>
    public float showTime = 1f;

    public Color normalMapColor = Color.white;
    public Color hardMapColor = Color.white;

    /// <summary>
    /// Keyed by the levelKey of each LevelPointPlace found in Awake. OnDestroy sets it to null.
    /// </summary>
    private Dictionary<string, LevelPointControl> _levelPointsDict;
    /// <summary>
    /// Candidates for gamepad navigation: the level points, then every RandomLevelController under
    /// the map.
    /// </summary>
    private List<UnityEngine.MonoBehaviour> _padPointsList;
    private Dictionary<string, Transform> _randomLevelPosDict;

    public UIDraggablePanel draggablePanel;
    public LevelPointControl selectedItem;
    /// <summary>
    /// Gamepad focus, which can be a satellite as well as a level point. It is kept apart from
    /// selectedItem, which only Awake assigns.
    /// </summary>
    private MonoBehaviour _padSelectedItem;

    /// <summary>
    /// FocusPadSelectedItem sets this to true and Deselect sets it to false. Update accepts button
    /// A only while it is true.
    /// </summary>
    private bool enableToInput;

    private UIPanel _panel;
    
    /// <summary>
    /// A set, so adding the same object twice counts once. For example, two overlapping scrolls
    /// both add this map, and a single RemoveAnimObject(this) takes it out.
    /// </summary>
    private HashSet<object> animObjects = new HashSet<object>();

    public Action ItemSelected;

    public void AddAnimObject(object animObject)
    {
        animObjects.Add(animObject);
    }

    /// <summary>
    /// Remove returns false for an object that is not tracked. So FinishedTween fires only when the
    /// last tracked object leaves, not on later repeated removals.
    /// </summary>
    public void RemoveAnimObject(object animObject)
    {
        if (animObjects.Remove(animObject))
        {
            if (animObjects.Count == 0)
            {
                if (FinishedTween != null)
                    FinishedTween(this, EventArgs.Empty);
            }
        }
    }

    public event EventHandler<LevelSelectedEventArgs> LevelPointSelected;

    public event EventHandler ActionAreaPress;

    public event EventHandler FinishedTween;

    /// <summary>
    /// Created lazily by SetLevelStatistics and set to null once Update hands it to ShowNewPoints,
    /// so null means nothing is queued.
    /// </summary>
    private List<LevelPointControl> _newPoints;

    public List<LevelPointControl> NewPoints
    {
        get
        { return _newPoints; }
    }

    private bool _isEnabled = true;

    public bool IsEnabled
    {
        get { return _isEnabled; }
        // Pushes the flag to the drag contents, to every level point button and to all four
        // satellite buttons.
        set
        {
            _isEnabled = value;
            if (this.dragPanelContents != null)
            { this.dragPanelContents.enabled = _isEnabled; }

            if (_levelPointsDict != null && _levelPointsDict.Count > 0)
            {
                foreach (var lp in _levelPointsDict.Values)
                {
                    lp.button.isEnabled = _isEnabled;
                }
            }

            this.hardRandom.button.isEnabled = _isEnabled;
            this.survivalRandom.button.isEnabled = _isEnabled;
            this.normalRandom.button.isEnabled = _isEnabled;
            this.mediumRandom.button.isEnabled = _isEnabled;
        }
    }

    public bool IsNormalMode { get; private set; }

    /// <summary>
    /// Chooses Normal/Survival or Hard/HardSurvival statistics for each point. It attaches
    /// satellites only in normal mode when Grinds has entries, and sorts the queued points by level
    /// index.
    /// </summary>
    public void SetLevelStatistics(bool normal)
    {
        this.IsNormalMode = normal;
        background.color = normal ? normalMapColor : hardMapColor;

        string lastLevelKey = null;
        if (normal && ProfileManager.Instance.Profile.Grinds.Count > 0)
        {       // высчитываем последний пройденный уровень, относительно таймлайна
            // Takes the LevelKey of the first enumerated Grinds entry. Its only use is to pick the
            // point that gets the satellites.
            lastLevelKey = ProfileManager.Instance.Profile.Grinds.Values.First().LevelKey;
        }
        else
        {   // прячем спутники
            normalRandom.button.IsVisible = false;
            normalRandom.transform.parent = transform;

            hardRandom.button.IsVisible = false;
            hardRandom.transform.parent = transform;


            mediumRandom.button.IsVisible = false;
            mediumRandom.transform.parent = transform;

            survivalRandom.button.IsVisible = false;
            survivalRandom.transform.parent = transform;
        }

        GameModes gmLocal = normal ? GameModes.Normal : GameModes.Hard;
        GameModes gmSurvival = normal ? GameModes.Survival : GameModes.HardSurvival;

        foreach (LevelPointControl point in _levelPointsDict.Values)
        {
            LevelStatistic stat;
            // A point with an eventName uses Arena when its key contains "arena" in any case, for
            // example "ArenaDesert". Otherwise it uses Event.
            if (!String.IsNullOrEmpty(point.eventName))
            {
                GameModes gm = point.levelKey.ToLower().Contains("arena") ? GameModes.Arena : GameModes.Event;
                stat = ProfileManager.Instance.Profile.GetLevelStatistic(point.levelKey, gm);
            }
            else if (point.survival)
                stat = ProfileManager.Instance.Profile.GetLevelStatistic(point.levelKey, gmSurvival);
            else
                stat = ProfileManager.Instance.Profile.GetLevelStatistic(point.levelKey, gmLocal);

            // A point without a statistic stays hidden, keeps its old LevelStat and is never
            // queued.
            if (stat == null)
            {
                point.button.IsVisible = false;
                Logger.LogInfo("Not found stat for " + point.levelKey);
                continue;
            }

            // Only the point that matches lastLevelKey gets satellites. A satellite with no
            // statistic for its random mode is hidden and moved back under the map, which frees
            // its old slot.
            if (lastLevelKey == stat.LevelKey)
            {
                normalRandom.LevelStat = ProfileManager.Instance.Profile.GetLevelStatistic(stat.LevelKey, GameModes.RandomEasy);
                hardRandom.LevelStat = ProfileManager.Instance.Profile.GetLevelStatistic(stat.LevelKey, GameModes.RandomHard);
                mediumRandom.LevelStat = ProfileManager.Instance.Profile.GetLevelStatistic(stat.LevelKey, GameModes.RandomMedium);
                survivalRandom.LevelStat = ProfileManager.Instance.Profile.GetLevelStatistic(stat.LevelKey, GameModes.RandomSurvival);

                if (normalRandom.LevelStat != null)
                {
                    SetSatelliteLevel(point, normalRandom);
                }
                else
                {
                    normalRandom.button.IsVisible = false;
                    normalRandom.transform.parent = transform;
                }

                if (hardRandom.LevelStat != null)
                {
                    SetSatelliteLevel(point, hardRandom);
                }
                else
                {
                    hardRandom.button.IsVisible = false;
                    hardRandom.transform.parent = transform;
                }

                if (mediumRandom.LevelStat != null)
                {
                    SetSatelliteLevel(point, mediumRandom);
                }
                else
                {
                    mediumRandom.button.IsVisible = false;
                    mediumRandom.transform.parent = transform;
                }

                if (survivalRandom.LevelStat != null)
                {
                    SetSatelliteLevel(point, survivalRandom);
                }
                else
                {
                    survivalRandom.button.IsVisible = false;
                    survivalRandom.transform.parent = transform;
                }
            }
            
            if (stat.Mode == GameModes.Event || stat.Mode == GameModes.Arena) //Показываем кнопку ивентового\ареналового уровня, когда выполняется условие
            {
                var result = stat.LevelSL.unlockPrerequisite.Confirm(ProfileManager.Instance.Profile);

                if (result)
                {
                    // A met prerequisite only lifts Locked to New and keeps any further
                    // progress. An unmet one forces Locked on every call, even for a previously
                    // opened level.
                    if (stat.Status == LevelStatisticStates.Locked)
                        stat.Status = LevelStatisticStates.New;
                }
                else
                {
                    stat.Status = LevelStatisticStates.Locked;
                }
            }

            // Points above New are shown at once, and Opened ones with wins are also queued
            // for the animation. New points stay hidden until ShowNewPoints reveals them, and
            // lower statuses stay hidden.
            if (stat.Status > LevelStatisticStates.New)
            {
                point.LevelStat = stat;
                point.button.IsVisible = true;
                if (stat.Status == LevelStatisticStates.Opened && stat.Wins > 0)
                {
                    if (_newPoints == null)
                        _newPoints = new List<LevelPointControl>();
                    _newPoints.Add(point);
                    AddAnimObject(point);
                }
            }
            else
            {
                point.button.IsVisible = false;
                point.LevelStat = stat;
                if (stat.Status == LevelStatisticStates.New)
                {
                    if (_newPoints == null)
                        _newPoints = new List<LevelPointControl>();
                    _newPoints.Add(point);
                    AddAnimObject(point);
                }
            }
        }

        // Sorts by level index so the reveal runs in level order, for example indices 5, 2, 9
        // become 2, 5, 9.
        if (_newPoints != null && _newPoints.Count > 1)             
            _newPoints.Sort((x, y) =>
            {
                return x.LevelStat.LevelSL.index - y.LevelStat.LevelSL.index;
            });
    }

    /// <summary>
    /// Runs in this order: the slot dictionary, a recursive search for level points, then the pad
    /// list. Every point starts hidden, takes the current enabled state and subscribes to clicks.
    /// </summary>
    void Awake()
    {
        _randomLevelPosDict = new Dictionary<string, Transform>();
        if (randomLevelPositions != null && randomLevelPositions.Length > 0)
        {
            foreach (var rlp in randomLevelPositions)
            {
                _randomLevelPosDict.Add(rlp.key, rlp.transform);
            }
        }

        _levelPointsDict = new Dictionary<string, LevelPointControl>();
        FindLevelPoints(gameObject, _levelPointsDict);

        _padPointsList = new List<MonoBehaviour>();
        _padPointsList.AddRange(_levelPointsDict.Values.ToArray());
        FindRandomLevels(gameObject, _padPointsList);

        foreach (var point in _levelPointsDict.Values)
        {
            // The first enumerated point becomes selectedItem and the pad focus only if no
            // selectedItem was assigned in the inspector.
            if (selectedItem == null)
            {
                selectedItem = point;
                _padSelectedItem = point;
            }

            point.button.IsVisible = false;
            point.button.isEnabled = _isEnabled;
            point.button.Click += this.HandlePointClick;
        }

        canShowNewPoints = false;

        // OnUpdateTween reads and writes this panel's clip range on every scroll step.
        _panel = this.draggablePanel.GetComponent<UIPanel>();

        if (null != this.background)
        {
            background.MakePixelPerfect();
        }
    }

    /// <summary>
    /// Keys that are missing or map to null are ignored.
    /// </summary>
    public void UpdateLevelPointControl(string levelKey)
    {
        if (_levelPointsDict.ContainsKey(levelKey) && _levelPointsDict[levelKey] != null)
        {
            _levelPointsDict[levelKey].UpdateView();
        }
    }

   //-- обработчик событий ---------------------------------
    void HandlePointClick(object sender, EventArgs e)
    {
        // The sender is expected to be the point's UIButtonController. The LevelStat passed to
        // listeners is whatever SetLevelStatistics last assigned.
        var lpc = (sender as UIButtonController).GetComponent<LevelPointControl>();
        StartMoveToLevelPoint(lpc.levelKey, showTime / 2f);
        if (LevelPointSelected != null)
        {
            var statistic = new LevelSelectedEventArgs(lpc.LevelStat);
            LevelPointSelected(this, statistic);
        }
    }

    public void OpenLevelWindow(string levelKey)
    {
        LevelPointControl lpc;
        // An unknown key does nothing: it neither scrolls nor raises the event.
        if (_levelPointsDict.TryGetValue(levelKey, out lpc))
        {
            StartMoveToLevelPoint(levelKey, showTime / 2f);
            if (LevelPointSelected != null)
            {
                var statistic = new LevelSelectedEventArgs(lpc.LevelStat);
                LevelPointSelected(this, statistic);
            }
        }
    }

    /// <summary>
    /// Searches depth first and stops descending at the first LevelPointPlace on each branch, so
    /// places nested under one are not collected. A repeated levelKey makes Add throw.
    /// </summary>
    void FindLevelPoints(GameObject go, Dictionary<string, LevelPointControl> dict)
    {
        var lpp = go.GetComponent<LevelPointPlace>();
        if (lpp == null)
        {
            foreach (object o in go.transform)
            {
 	            FindLevelPoints((o as Transform).gameObject, dict);                    
            }          
        }
        else 
        {
            dict.Add(lpp.levelKey, lpp.GetLevelPoint()); 
        }
    }

    /// <summary>
    /// Uses the same depth-first search as FindLevelPoints, stopping at the first
    /// RandomLevelController on each branch.
    /// </summary>
    void FindRandomLevels(GameObject go, List<UnityEngine.MonoBehaviour> list)
    {
        var rlc = go.GetComponent<RandomLevelController>();
        if (rlc == null)
        {
            foreach (object o in go.transform)
            {
                FindRandomLevels((o as Transform).gameObject, list);
            }
        }
        else
        {
            list.Add(rlc);
        }
    }

    public void MoveToToLevelPoint(string levelKey)
    {
        // A zero time makes the jump instant, with no tween.
        StartMoveToLevelPoint(levelKey, 0f);
    }

    public void StartMoveToLevelPoint(string levelKey, float time)
    {
        // Stops any running panel tween even when the key is unknown.
        iTween.Stop(draggablePanel.gameObject);
        LevelPointControl lpc;
        if (_levelPointsDict.TryGetValue(levelKey, out lpc))
        {
            _padSelectedItem = lpc;
            this.StartMoveToLevelPoint(lpc.transform.position, time);
        }
    }

    public void StartMoveToLevelPoint(Vector3 pointPosition, float time)
    {
        Transform tr = this.draggablePanel.transform;
        Vector3 tra = tr.lossyScale;
        
        // The panel offset is its world position minus the point's position, converted to local
        // units. For example, with the panel at x 0, the point at x 1.5 and lossyScale 0.0025, r.x
        // is -1.5 / 0.0025 = -600.
        Vector3 r = tr.position - pointPosition;
        r.z = tr.localPosition.z;
        r.x = r.x / tra.x;
        r.y = r.y / tra.y;

        // Registers before branching. The instant path removes itself at once, which fires
        // FinishedTween if nothing else is animating. The tweened path is removed in
        // OnFinishTween.
        AddAnimObject(this);

        if (time > 0f)
        {
            // iTween calls OnUpdateTween and OnFinishTween by name on this GameObject.
            iTween.MoveTo(draggablePanel.gameObject, iTween.Hash("position", r, "time", time, "islocal", true,
                                                                "onupdate", "OnUpdateTween", "onupdatetarget", gameObject,
                                                                "oncomplete", "OnFinishTween", "oncompletetarget", gameObject));
        }
        else
        {
            RemoveAnimObject(this);
            draggablePanel.transform.localPosition = r;
            this.OnUpdateTween();
        }        
    }

    void OnUpdateTween()
    {
        // Setting the clip centre to minus the panel offset keeps the visible window fixed while
        // the content moves. RestrictWithinBounds can then pull the panel back at the map edges,
        // so the target may not end up centred.
        var clipRange = _panel.clipRange;
        var position = _panel.transform.localPosition;
        clipRange.x = -position.x;
        clipRange.y = -position.y;
        _panel.clipRange = clipRange;
        this.draggablePanel.RestrictWithinBounds(true);
    }

    void OnFinishTween()
    {
        this.OnUpdateTween();

        RemoveAnimObject(this);

        // With a controller active, the item under the view regains hover when the scroll ends.
        if (PadControllerManager.ContollerEnabled)
        {
            this.FocusPadSelectedItem();
        }
    }

    void Update()
    {
        if (canShowNewPoints && _newPoints != null && _newPoints.Count > 0)
        {
            foreach (var point in _newPoints)
            {
                // Moves each queued point one step, New to Opened or Opened to Done. This runs
                // before the coroutine, so ShowNewPoints sees the new status.
                point.LevelStat.Status += 1;
            }

            StartCoroutine(ShowNewPoints(_newPoints));

            // Cleared so each batch is shown only once. A later SetLevelStatistics call starts a
            // new list.
            _newPoints = null;
        }

        if (PadControllerManager.Exists)
        {
            if (PadControllerManager.Instance.StickMoved()
                && !TutorialManager.Instance.isShown)
            {
                var axisDirection = new Vector2(
                    PadControllerManager.Instance.getAnalog(ControllerAnalogs.LEFTX),
                    PadControllerManager.Instance.getAnalog(ControllerAnalogs.LEFTY));
                axisDirection = axisDirection.normalized;
                // A dot product of 0.75 or more keeps candidates within about 41 degrees of the
                // stick direction.
                this.GetNextControllerPoint(axisDirection, 0.75f);
            }

            // Clicks the focused item through SendMessage, but only after a focus and while the
            // check on its UIControl passes.
            if (enableToInput 
                && PadControllerManager.Instance.isPressed(ControllerButtons.BUTA) 
                && NGUITools.CheckAvtiveForGamePad(this._padSelectedItem.GetComponent<UIControl>(), false))
            {
                this._padSelectedItem.SendMessage(AnimationOrTween.Trigger.OnClick.ToString(), true, SendMessageOptions.DontRequireReceiver);
            }
        }

        // Dragging the map is disabled while the tutorial is shown.
        this.draggablePanel.enabled = !TutorialManager.Instance.isShown;
    }

    public void Deselect()
    {
        enableToInput = false;
    }

    /// <summary>
    /// Candidates are the other pad points whose collider is enabled and whose direction passes the
    /// dot threshold. The dot product uses only x and y. The nearest candidate closer than 6 world
    /// units wins. For example, candidates at 2 and 4 give the one at 2, and a single candidate at
    /// 7 leaves the focus unchanged.
    /// </summary>
    void GetNextControllerPoint(Vector2 axisDirection, float minDotProduct)
    {
        Vector3 selectedPosition = this._padSelectedItem.transform.position;
        MonoBehaviour nextPoint = this._padSelectedItem;

        List<MonoBehaviour> closePoints = new List<MonoBehaviour>();
        foreach (var point in this._padPointsList)
        {
            if (point == this._padSelectedItem)
                continue;

            if (point.GetComponent<Collider>() == null
                || !point.GetComponent<Collider>().enabled)
                continue;

            Vector3 direction = (point.transform.position - selectedPosition).normalized;
            var dotProduct = Vector2.Dot(direction, axisDirection);
            if (dotProduct >= minDotProduct)
                closePoints.Add(point);
        }

        float minDistance = 6f;
        foreach (var point in closePoints)
        {
            var distance = Vector3.Distance(selectedPosition, point.transform.position);
            if (distance < minDistance)
            {
                nextPoint = point;
                minDistance = distance;
            }
        }

        // Moves the focus and scrolls to it only when a nearer item was found and the current item
        // passes its UIControl check.
        if (this._padSelectedItem != nextPoint
            && NGUITools.CheckAvtiveForGamePad(this._padSelectedItem.GetComponent<UIControl>(), false))
        {
            this._padSelectedItem = nextPoint;
            this.FocusPadSelectedItem();
            StartMoveToLevelPoint(this._padSelectedItem.transform.position, showTime / 2f);
        }
    }

    private void FocusPadSelectedItem()
    {
        // Clears hover on every item first so that only the newly focused item ends up hovered.
        foreach (var point in this._padPointsList)
        {
            point.SendMessage(AnimationOrTween.Trigger.OnHover.ToString(), false, SendMessageOptions.DontRequireReceiver);
        }
        
        if (this.ItemSelected != null)
        {
            this.ItemSelected();
        }

        enableToInput = true;
        this._padSelectedItem.SendMessage(AnimationOrTween.Trigger.OnHover.ToString(), true, SendMessageOptions.DontRequireReceiver);
    }    

    IEnumerator ShowNewPoints(List<LevelPointControl> newPoints)
    {
        try
        {
            // Called with no target, this stops every iTween in the scene, including any panel
            // scroll already in progress.
            iTween.Stop();
            GUIUtils.LockUICamera(true);

            foreach (var point in newPoints)
            {
                // Each point is shown with particles and sound, then the panel scrolls to it over
                // showTime before the coroutine waits that long.
                point.button.IsVisible = true;
                point.PlayShowingParticels();
                point.PlayShowingSound();

                this.StartMoveToLevelPoint(point.transform.position, showTime);
                yield return new WaitForSeconds(showTime);

                // The point's own reveal takes it off animObjects: a just-won point (Opened, now
                // Done) redraws itself won, a new one (now Opened) draws its path.
                if (point.LevelStat.Status == LevelStatisticStates.Done)
                    StartCoroutine(point.ShowUpdateLevel(showTime));
                else
                    point.StartShow(showTime);
            }
        }
        finally
        {
            // Unlocks the UI camera input when the iteration ends or throws.
            GUIUtils.LockUICamera(false);
        }
    }

    /// <summary>
    /// Raises ActionAreaPress with empty event arguments.
    /// </summary>
    void OutlinePress()
    {
        if (ActionAreaPress != null)
            ActionAreaPress(this, EventArgs.Empty);
    }

    void OnDestroy()
    {
        // Unsubscribes from every point's click. The null check skips the loop if the dictionary
        // was never built or was already cleared.
        if (_levelPointsDict != null)
        {
            foreach (var point in _levelPointsDict.Values)
            {
                point.button.Click -= this.HandlePointClick;
            }
            _levelPointsDict = null;
        }
    }

    
    public void SetSatelliteLevel(LevelPointControl point, RandomLevelController satellite)
    {
        // Builds the slot key from the level key and a two-digit index, for example "forest" with
        // index 3 gives "forest_03". If that slot exists, the satellite is parented there at zero
        // local offset.
        string key = satellite.LevelStat.LevelSL.key + "_" + satellite.LevelStat.LevelSL.index.ToString("00");

        Transform positionTransform;

        if (_randomLevelPosDict.TryGetValue(key, out positionTransform))
        {
            satellite.transform.parent = positionTransform;
            satellite.transform.localPosition = Vector3.zero;
        }
        else
        {
            // First throws InvalidOperationException when no slot key is the level key plus "_" and
            // a number with an empty slot. Slots count as free only while they have no children, which is why
            // hidden satellites are moved back under the map. The chosen slot's suffix then
            // overwrites the level index, e.g. key "forest" and slot "forest_03" give index 3.
            string prefix = satellite.LevelStat.LevelSL.key + "_";
            int slotIndex;
            var freePos = _randomLevelPosDict.First(kv => kv.Key.StartsWith(prefix, StringComparison.Ordinal)
                                                          && int.TryParse(kv.Key.Substring(prefix.Length), out slotIndex)
                                                          && kv.Value.childCount == 0);
            satellite.LevelStat.LevelSL.index = int.Parse(freePos.Key.Substring(prefix.Length));
            satellite.transform.parent = freePos.Value;
            satellite.transform.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Carries the selected point's statistic. Only the constructor sets it.
    /// </summary>
    public class LevelSelectedEventArgs : EventArgs
    {
        public LevelSelectedEventArgs(LevelStatistic ls)
        {
            this.LevelStat = ls;
        }

        public LevelStatistic LevelStat
        {
            get;
            private set;
        }
    }
}
