/*
 * Runs a set of UI tweens, configured in the inspector, as one animation, with each entry driving
 * an NGUI tweener component on its own target object. Refresh is called from Awake. It gathers the
 * entries that have a target into a working list and derives the total Duration and the largest
 * delay. Play snaps reset-on-play targets to their start values and arms the run. Update advances
 * an unscaled timer, starts each entry once its delay has passed, and restarts finished tweeners
 * until their repeat count is used up. Once the timer passes Duration with no tweener still
 * enabled, StopTweens clears the run state, releases the UI lock and raises AllTweensFinished.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Объект именованные туины содержащий в себе аниацию
/// </summary>
public class UITweenContainer : IgnoreTimeScale
{
    /// <summary>
    /// Refresh reads all three arrays, so edits made after Awake reach Update only once Refresh is
    /// called again.
    /// </summary>
    public TargetTweenVector3[] vector3Tweens;
    public TargetTweenColor[] colorTweens;
    public TargetTweenColorAlfa[] alfaTweens;

    /// <summary>
    /// Завершение всех анимаций
    /// </summary>
    public event EventHandler AllTweensFinished;
    /// <summary>
    /// Raised at the very end of Play with empty args, after the run has been armed and its first
    /// Update may already have run.
    /// </summary>
    public event EventHandler StartPaying;

    /// <summary>
    /// Optional companion tweener: Play starts it with the inverted direction flag, and while it is
    /// set but not playing, Update stops the whole container.
    /// </summary>
    public AutoTweener autoTweener;
    /// <summary>
    /// When set, Start calls Play(false), so the entries run from their from values to their to
    /// values.
    /// </summary>
    public bool playOnAwake;
    /// <summary>
    /// When set, Play locks the UI camera if it is not already locked, and StopTweens and OnDestroy
    /// unlock it.
    /// </summary>
    public bool lockUI;

    /// <summary>
    /// Direction of the current run as passed to Play; true makes StartTween run each entry from
    /// its to value back to its from value and mirrors the start delays.
    /// </summary>
    public bool Forward { get; private set; }

    /// <summary>
    /// Length in seconds of the longest entry that is not remove-on-finish, counting its delay and
    /// repeats; Update ends the run only after the timer passes it.
    /// </summary>
    public float Duration { get; private set; }

    /// <summary>
    /// Анимация выполняется
    /// </summary>
    public bool Playing
    {
        get { return _playing; }
    }

    private float _tweenTimer = -1; //"остановленность" анимации

    /// <summary>
    /// Built by Refresh from the entries that have a target; StopTweens takes remove-on-finish
    /// entries out of it, so those play only once per Refresh.
    /// </summary>
    private List<TargetTween> _tweensList;
    private bool _playing;
    private float _maxDelay; //максимальный delay

    /// <summary>
    /// Аргументы события окончания анимации
    /// </summary>
    private EventArgs _finishEventArgs;

    /// <summary>
    /// Анимирующий объект
    /// </summary>
    [Serializable]
    public class TargetTween
    {
        /// <summary>
        /// Easing method copied onto the tweener each time the entry is started.
        /// </summary>
        public UITweener.Method method;

        /// <summary>
        /// Seconds after the run starts before this entry first starts; in a forward run the entry
        /// waits the largest delay minus this one instead.
        /// </summary>
        public float delay;
        public AudioClip audioClip;
        public GameObject target;
        public float soundVolume = 1;
        public float duration;

        /// <summary>
        /// Number of runs; Refresh turns zero into one, and a negative value gives the same count
        /// of runs with every even run played in reverse.
        /// </summary>
        public int repeatCount = 1;
        /// <summary>
        /// Runs started in the current play: Update sets it to one on the first start and raises it
        /// on each repeat, and StopTweens sets it to repeatCount.
        /// </summary>
        [HideInInspector]
        public int repeatCounter = 0;

        /// <summary>
        /// When set, Play snaps the target to this entry's start value, and StartTween snaps
        /// position, scale or rotation to the tween's from value before it runs.
        /// </summary>
        public bool resetOnPlay;
        /// <summary>
        /// Such entries are left out of Duration and are taken out of the working list when the run
        /// stops.
        /// </summary>
        public bool removeOnFinish;

        /// <summary>
        /// Tweener-компонент над анимируемым target-объктом
        /// </summary>
        public UITweener Tweener { get; set; }

        /// <summary>
        /// Для анимации установленно нулевое время, т.е. анимация происходит мгновенно
        /// </summary>
        public bool Instantly
        {
            get { return duration == 0; }
        }
    }

    /// <summary>
    /// Анимируемый Vector3 target-объект
    /// </summary>
    [Serializable]
    public class TargetTweenVector3 : TargetTween
    {
        /// <summary>
        /// Selects the transform property StartTween drives: local position, local scale, or local
        /// rotation given as Euler angles.
        /// </summary>
        public TweenVector3Types type;
        
        public Vector3 from;
        public Vector3 to;

        /// <summary>
        /// Position only: the tweener looked up or added is TweenPositionDiscretely instead of
        /// TweenPosition.
        /// </summary>
        public bool discretly;
    }

    /// <summary>
    /// Анимируемый Color target-объект
    /// </summary>
    [Serializable]
    public class TargetTweenColor : TargetTween
    {
        public Color from;
        public Color to;
    }

    /// <summary>
    /// Анимируемый ColorAlfa target-объект
    /// </summary>
    [Serializable]
    public class TargetTweenColorAlfa : TargetTween
    {
        public bool includeChildren;
        

        /// <summary>
        /// Alpha as an integer from 0 to 100; Refresh clamps values outside that range.
        /// </summary>
        [Range(0, 100)]
        public int from = 100;

        [Range(0, 100)]
        public int to;
    }

    /// <summary>
    /// Тип анимации Vector3
    /// </summary>
    public enum TweenVector3Types
    {
        Position,
        Scale,
        Rotation
    }


    /// <summary>
    /// Инициализация объекта: подсчет длительности анимации,
    /// проверка входных данных на корректность и т.д.
    /// </summary>
    void Awake()
    {
        Refresh();
    }

    /// <summary>
    /// Подсчет длительности анимации, поирка входных данных на корректность и т.д.
    /// </summary>
    public void Refresh()
    {
        Duration = 0;
        float tempDuration = 0;
        _maxDelay = 0;
        _tweensList = new List<TargetTween>();


        //-------------- vector3 --------------
        if (vector3Tweens != null && vector3Tweens.Length > 0)
        {
            foreach (TargetTweenVector3 vtw in vector3Tweens)
            {
                // Entries without a target add nothing to Duration, the largest delay or the
                // working list.
                if (vtw.target == null)
                    continue;

                // Zero is turned into one so the entry counts as one run towards Duration; the
                // change is written back to the entry.
                if (vtw.repeatCount == 0)
                    vtw.repeatCount = 1;

                // Example: duration 0.5, repeatCount -3 and delay 0.2 give |0.5 × -3| + 0.2 = 1.7
                // seconds; the absolute value keeps ping-pong entries positive.
                tempDuration = Math.Abs(vtw.duration * vtw.repeatCount) + vtw.delay;

                if (tempDuration > Duration && !vtw.removeOnFinish)
                    Duration = tempDuration;

                // The largest delay is taken over all entries, remove-on-finish ones included, and
                // forward runs use it to mirror the delays.
                if (_maxDelay < vtw.delay)
                    _maxDelay = vtw.delay;

                _tweensList.Add(vtw);
            }
        }

        //-------------- color --------------
        if (colorTweens != null && colorTweens.Length > 0)
        {
            foreach (TargetTweenColor vtw in colorTweens)
            {
                if (vtw.target == null)
                    continue;

                if (vtw.repeatCount == 0)
                    vtw.repeatCount = 1;

                tempDuration = Math.Abs(vtw.duration * vtw.repeatCount) + vtw.delay;

                if (tempDuration > Duration && !vtw.removeOnFinish)
                    Duration = tempDuration;

                if (_maxDelay < vtw.delay)
                    _maxDelay = vtw.delay;

                _tweensList.Add(vtw);
            }
        }

        //-------------- color alfa --------------
        if (alfaTweens != null && alfaTweens.Length > 0)
        {
            foreach (TargetTweenColorAlfa vtw in alfaTweens)
            {
                if (vtw.target == null)
                    continue;

                if (vtw.repeatCount == 0)
                    vtw.repeatCount = 1;

                tempDuration = Math.Abs(vtw.duration * vtw.repeatCount) + vtw.delay;

                if (tempDuration > Duration && !vtw.removeOnFinish)
                    Duration = tempDuration;

                if (_maxDelay < vtw.delay)
                    _maxDelay = vtw.delay;

                // Both alpha ends are clamped into 0 to 100 and written back to the entry.
                if (vtw.from > 100 )
                    vtw.from = 100;
                else if (vtw.from < 0)
                    vtw.from = 0;

                if (vtw.to > 100)
                    vtw.to = 100;
                else if (vtw.to < 0)
                    vtw.to = 0;


                _tweensList.Add(vtw);
            }
        }

    }

    void Start()
    {
        if (playOnAwake)
            Play(false);
    }

    /// <summary>
    /// Linear search over the Vector3 entries only; it returns the first entry whose target
    /// matches, or null if none does.
    /// </summary>
    public TargetTweenVector3 GetTweenByTarget(GameObject target)
    {
        for (int i = 0; i < vector3Tweens.Length; i++)
        {
            if (vector3Tweens[i].target == target)
                return vector3Tweens[i];
        }
        return null;
    }

    /// <summary>
    /// Clears the target of every matching Vector3 entry instead of deleting it; the same entry
    /// objects sit in the working list, so Update and StartTween skip them from then on and Refresh
    /// leaves them out.
    /// </summary>
    public void RemoveTween(GameObject target)
    {
        for (int i = 0; i < vector3Tweens.Length; i++)
        {
            if (vector3Tweens[i].target == target)
                 vector3Tweens[i].target = null;
        }
    }

    /// <summary>
    /// Прогресс анимации
    /// </summary>
    void Update()
    {
        if (_playing)
        {
            //счетчик
            if (_tweenTimer == -1)
            {
                // On the first frame of a run the delta returned here is discarded, so the timer
                // starts from zero.
                _tweenTimer = 0;
                UpdateRealTimeDelta();
            }
            else
                _tweenTimer += UpdateRealTimeDelta();

            // пустой контейнер
            if (_tweensList.Count == 0 || autoTweener != null && !autoTweener.IsPlaying)
            {
                // With no entries, or once the companion autoTweener has stopped, the run ends at
                // once and AllTweensFinished is raised.
                StopTweens();
                return;

            }
            // запуск анимации
            foreach (TargetTween tw in _tweensList)
            {
                if (tw.target != null)
                {
                    // No tweener reference means the entry has not started in this run, since
                    // StopTweens clears the reference.
                    if (tw.Tweener == null)
                    {
                        // Example: delays 0 and 0.5 give a largest delay of 0.5; a non-forward run
                        // starts them at 0 and 0.5 seconds, a forward run at 0.5 and 0, so the
                        // order of starts is mirrored.
                        if ((!Forward && tw.delay <= _tweenTimer) || (Forward && _maxDelay - tw.delay <= _tweenTimer))
                        {
                            tw.repeatCounter = 1;
                            StartTween(tw, Forward);
                            continue;
                        }
                    }//отсчет количества повторений
                    else if (!tw.Tweener.enabled && tw.repeatCounter < Mathf.Abs(tw.repeatCount))
                    {
                        // A disabled tweener is taken as a finished run. With repeatCount -3 the
                        // runs go forward, reversed, forward, because the counter is 2 on the
                        // reversed one.
                        tw.repeatCounter++;
                        //каждая четная и repeatcount < 0 = tween в обратку
                        if (tw.repeatCount < 0 && tw.repeatCounter % 2 == 0)
                            StartTween(tw, !Forward);
                        else
                            StartTween(tw, Forward);
                        continue;
                    }
                }
            }

            //завершение анимации
            if (_tweenTimer > Duration)
            {
                // An entry still waiting for its delay has no tweener and does not hold the finish
                // back; only enabled tweeners do.
                bool finish = true;
                foreach (TargetTween tw in _tweensList)
                {
                    if (tw.target != null && tw.Tweener != null && tw.Tweener.enabled)
                    {
                        finish = false;
                        break;
                    }
                }
                if (finish)
                    StopTweens();
            }
        }
    }

    /// <summary>
    /// Запуск анимации
    /// </summary>
    /// <param name="tw">Анимируемый объект</param>
    /// <param name="forward">Направленность анимации</param>
    private void StartTween(TargetTween tw, bool forward)
    {
        // Entries whose target has been cleared are ignored.
        if (tw.target != null)
        {
            if (tw is TargetTweenColorAlfa)
            {
                var tween = tw as TargetTweenColorAlfa;
                TweenColorAlfa colorAlfa;
                // Reuses the referenced tweener when it sits on the target, else one found on the
                // target, else a newly added one; an existing component is Reset before being set
                // up again.
                if (tween.Tweener != null && tween.Tweener.gameObject == tween.target)
                    colorAlfa = tween.Tweener as TweenColorAlfa;
                else
                    colorAlfa = tween.target.GetComponent<TweenColorAlfa>();
                if (colorAlfa == null)
                    colorAlfa = tween.target.AddComponent<TweenColorAlfa>();
                else
                    colorAlfa.Reset();

                colorAlfa.includeChildren = tween.includeChildren;
                colorAlfa.method = tween.method;
                // Forward swaps the ends, so a forward run plays from the entry's to value back to
                // its from value.
                colorAlfa.from = !forward ? tween.from : tween.to;
                colorAlfa.to = !forward ? tween.to : tween.from;

                tw.Tweener = colorAlfa;
            }
            else if (tw is TargetTweenColor)
            {
                var tween = tw as TargetTweenColor;
                TweenColor color;
                if (tween.Tweener != null && tween.Tweener.gameObject == tween.target)
                    color = tween.Tweener as TweenColor;
                else
                    color = tween.target.GetComponent<TweenColor>();

                if (color == null)
                    color = tween.target.AddComponent<TweenColor>();
                else color.Reset();

                color.method = tween.method;
                color.from = !forward ? tween.from : tween.to;
                color.to = !forward ? tween.to : tween.from;

                tw.Tweener = color;
            }
            else
            {
                var tween = tw as TargetTweenVector3;
                // Only Vector3 entries play their clip, once at every start including each repeat.
                NGUITools.PlaySound(tween.audioClip, tween.soundVolume, 1f);
                switch (tween.type)
                {
                    case TweenVector3Types.Position:
                        TweenPosition tweenPosition;
                        if (tween.Tweener != null && tween.Tweener.gameObject == tween.target)
                            tweenPosition = tween.Tweener as TweenPosition;
                        else if (tween.discretly)
                            tweenPosition = tween.target.GetComponent<TweenPositionDiscretely>();
                        else
                            tweenPosition = tween.target.GetComponent<TweenPosition>();

                        if (tweenPosition == null)
                        {
                            if (tween.discretly)
                                tweenPosition = tween.target.AddComponent<TweenPositionDiscretely>();
                            else
                                tweenPosition = tween.target.AddComponent<TweenPosition>();
                        }
                        else tweenPosition.Reset();

                        tweenPosition.method = tween.method;
                        tweenPosition.style = UITweener.Style.Once;
                        tweenPosition.from = !forward ? tween.from : tween.to;
                        tweenPosition.to = !forward ? tween.to : tween.from;

                        // The snap uses the tweener's from value, which already reflects the
                        // direction, so the target jumps to where this run begins.
                        if (tw.resetOnPlay)
                            tw.target.transform.localPosition = tweenPosition.from;

                        tw.Tweener = tweenPosition;
                        break;
                    case TweenVector3Types.Scale:
                        TweenScale tweenScale;
                        if (tween.Tweener != null && tween.Tweener.gameObject == tween.target)
                            tweenScale = tween.Tweener as TweenScale;
                        else
                            tweenScale = tween.target.GetComponent<TweenScale>();

                        if (tweenScale == null)
                            tweenScale = tween.target.AddComponent<TweenScale>();
                        else tweenScale.Reset();

                        tweenScale.method = tween.method;
                        tweenScale.from = !forward ? tween.from : tween.to;
                        tweenScale.to = !forward ? tween.to : tween.from;


                        if (tw.resetOnPlay)
                            tw.target.transform.localScale = tweenScale.from;

                        tw.Tweener = tweenScale;
                        break;
                    case TweenVector3Types.Rotation:
                        TweenRotation tweenRotation;
                        if (tween.Tweener != null && tween.Tweener.gameObject == tween.target)
                            tweenRotation = tween.Tweener as TweenRotation;
                        else
                            tweenRotation = tween.target.GetComponent<TweenRotation>();
                        if (tweenRotation == null)
                            tweenRotation = tween.target.AddComponent<TweenRotation>();
                        else tweenRotation.Reset();

                        tweenRotation.method = tween.method;
                        tweenRotation.from = !forward ? tween.from : tween.to;
                        tweenRotation.to = !forward ? tween.to : tween.from;

                        if (tw.resetOnPlay)
                            tw.target.transform.localRotation = Quaternion.Euler(tweenRotation.from);

                        tw.Tweener = tweenRotation;
                        break;
                }
            }

            // A single pass per start, because repeats are driven by Update rather than by the
            // tweener's own looping style.
            tw.Tweener.style = UITweener.Style.Once;
            tw.Tweener.duration = tw.duration;
            // Enabling the component starts it; Update later treats it being disabled again as the
            // end of that run.
            tw.Tweener.enabled = true;
        }
    }

    /// <summary>
    /// Проиграть анимацию
    /// </summary>
    /// <param name="forward">Направленность анимации</param>
    /// <param name="finishAgrs"></param>
    public void Play(bool forward = true, EventArgs finishAgrs = null)
    {
        //перед началом анимации, необходимо установить сначальные значения для анимируемых объектов:
        //например, позиции,масштаба или цвета
        foreach (TargetTween tw in _tweensList)
        {
            //если надо брать начальные значения или в обратном направлении - брать конечные
            if (tw.resetOnPlay)
            {
                // Any resetOnPlay entry clears the timer.
                _tweenTimer = -1;

                // The value is set only when a matching tweener component already exists on the
                // target, as after an earlier run; forward picks the to value, which matches the
                // end StartTween begins from.
                if (tw is TargetTweenColorAlfa)
                {
                    var tween = tw as TargetTweenColorAlfa;
                    TweenColorAlfa colorAlfa;
                    if (tween.Tweener != null && tween.Tweener.gameObject == tween.target)
                        colorAlfa = tween.Tweener as TweenColorAlfa;
                    else
                        colorAlfa = tween.target.GetComponent<TweenColorAlfa>();

                    if (colorAlfa != null)
                        colorAlfa.alfa = !forward ? tween.@from : tween.@to;
                }

                // A plain if is enough because the alpha and colour entry classes both derive
                // directly from TargetTween, so at most one of these branches matches.
                if (tw is TargetTweenColor)
                {
                    var tween = tw as TargetTweenColor;
                    TweenColor color;
                    if (tween.Tweener != null && tween.Tweener.gameObject == tween.target)
                        color = tween.Tweener as TweenColor;
                    else
                        color = tween.target.GetComponent<TweenColor>();

                    if (color != null)
                        color.color = !forward ? tween.@from : tween.@to;
                }
                else if (tw is TargetTweenVector3)
                {
                    var tween = tw as TargetTweenVector3;
                    TweenPosition tweenPosition;
                    TweenScale tweenScale;
                    switch (((TargetTweenVector3)tw).type)
                    {
                        case TweenVector3Types.Position:

                            if (tween.Tweener != null && tween.Tweener.gameObject == tween.target)
                                tweenPosition = tween.Tweener as TweenPosition;
                            else
                                tweenPosition = tween.target.GetComponent<TweenPosition>();

                            if (tweenPosition != null)
                                tw.target.transform.localPosition = !forward ? tween.from : tween.to;
                            break;
                        case TweenVector3Types.Scale:
                            if (tween.Tweener != null && tween.Tweener.gameObject == tween.target)
                                tweenScale = tween.Tweener as TweenScale;
                            else
                                tweenScale = tween.target.GetComponent<TweenScale>();
                            if (tweenScale != null)
                                tw.target.transform.localScale = !forward ? tween.from : tween.to;
                            break;
                        case TweenVector3Types.Rotation:

                            TweenRotation tweenRotation;
                            if (tween.Tweener != null && tween.Tweener.gameObject == tween.target)
                                tweenRotation = tween.Tweener as TweenRotation;
                            else
                                tweenRotation = tween.target.GetComponent<TweenRotation>();

                            if (tweenRotation != null)
                                tw.target.transform.localRotation = !forward ? Quaternion.Euler(tween.from) : Quaternion.Euler(tween.to);
                            break;
                    }
                }
            }
        }

        // A run that is still in progress is stopped first. This fires AllTweensFinished with the
        // old run's args, before the new args are stored.
        if (_playing)
            StopTweens();

        // Stored after the stop above, so the next AllTweensFinished carries these args, and
        // StopTweens clears them afterwards.
        _finishEventArgs = finishAgrs;
        // Locks only if the camera is not already locked, while StopTweens unlocks whenever lockUI
        // is set.
        if (lockUI && !GUIUtils.IsLocked)
            GUIUtils.LockUICamera(true);
        Forward = forward;
        // Reset so the first Update starts the timer from zero.
        _tweenTimer = -1;
        _playing = true;

        if(null != autoTweener)
            autoTweener.Play(!forward);

        // Runs the first frame at once, so entries that are due immediately start inside Play; on
        // a disabled or inactive object they wait for a later Update.
        if (enabled && gameObject.activeSelf)
            Update();
        if (StartPaying != null)
            StartPaying(this, EventArgs.Empty);
    }

    /// <summary>
    /// Остновка проигрывания анимации
    /// </summary>
    public void StopTweens()
    {
        _tweenTimer = -1;
        _playing = false;

        for (int i = 0; i < _tweensList.Count; i++)
        {
            if (_tweensList[i].Tweener != null)
            {
                // Only the reference is dropped; the component stays on its target and is found
                // again by GetComponent when the entry next starts.
                _tweensList[i].Tweener = null;
                _tweensList[i].repeatCounter = _tweensList[i].repeatCount;
            }
            if (_tweensList[i].removeOnFinish)
            {
                _tweensList.Remove(_tweensList[i]);
                // Steps back after the removal so the element that shifted into this index is not
                // skipped.
                i--;
            }
        }

        if (lockUI)
            GUIUtils.LockUICamera(false);

        // Raised on every stop, including the stop Play makes for a run still in progress and the
        // immediate stop of an empty container.
        if (AllTweensFinished != null)
            AllTweensFinished(this, _finishEventArgs);

        _finishEventArgs = null;
    }

    /// <summary>
    /// Unlocks the UI camera on destruction whenever lockUI is set, whether or not a run was in
    /// progress.
    /// </summary>
    void OnDestroy()
    {
        if (lockUI)
            GUIUtils.LockUICamera(false);
    }
}
