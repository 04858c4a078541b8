/*
 * Queues completed profile achievements and plays them one at a time as an animated hint on a
 * single cloned item controller. Awake subscribes to every profile achieve's property changes,
 * clones the controller prefab and points four tweens at the clone. When an achieve's Completed
 * property changes and it is now completed, it is appended to hintsPool. ShowPool plays the head
 * of the queue, and each finished animation removes that head and shows the next.
 */
using com.fenbenix.td.model;
using System.Collections.Generic;
using System;
using com.fenbenix.objectmodel;
using UnityEngine;

public class AchieveHintsManager : Mediator 
{
    public UITweenContainer _animation;
    public List<Achieve> hintsPool;
    public AchieveItemController achieveController;
    public bool isBlock = false;
    private AchieveItemController _achieveController;
    

    public static AchieveHintsManager Instance { get; private set; }

    public override void Awake()
    {
        Instance = this;
        base.Awake();
        _animation.AllTweensFinished += AnimationFinished;
        hintsPool = new List<Achieve>();

        BindToProfileAchieves();

        // Cloned once, so every hint reuses the same item instead of spawning one per achievement.
        _achieveController = (Instantiate(achieveController.gameObject) as GameObject).GetComponent<AchieveItemController>();

        _achieveController.transform.parent = gameObject.transform;
        _achieveController.transform.localScale = new Vector3(1,1,1);
        _achieveController.transform.localPosition = Vector3.zero;

        // Index 0 and 1 of both tween lists must exist, or Awake throws.
        _animation.vector3Tweens[0].target = _achieveController.gameObject;
        _animation.vector3Tweens[1].target = _achieveController.gameObject;
        _animation.alfaTweens[0].target = _achieveController.gameObject;
        _animation.alfaTweens[1].target = _achieveController.gameObject;
    }

    public void BindToProfileAchieves()
    {
        foreach (var achieve in ProfileManager.Instance.Profile.Achieves.Values)
        {
            achieve.PropertiesChanged += new PropertiesChangedEventHandler(Achieve_PropertiesChanged);
        }
    }

    void Achieve_PropertiesChanged(object sender, PropertiesChangedEventArgs e)
    {
        // Only the Completed property matters here, and the sender is cast as an Achieve.
        if (e.Contains("Completed"))
        {
            Achieve ach = sender as Achieve;
            if (ach.Completed) AddAchieve(ach);
        }
    }

    public override void Start()
    {        
        base.Start();
        if (hintsPool.Count > 0 && !_animation.Playing)
        {
            ShowPool();
        }    
    }

    public void AddAchieve(Achieve achieve)
    {
        // Only queues the achieve; display begins when ShowPool next runs, from Start or after an
        // animation finishes.
        hintsPool.Add(achieve);
    }

    void AnimationFinished(object sender, EventArgs e)
    {
        // The finished hint is at index 0, since ShowPool only ever plays the head.
        hintsPool.RemoveAt(0);      
        ShowPool();
    }

    public void ShowPool()
    {
        if (hintsPool.Count > 0 && !_animation.Playing)
        {
            if (hintsPool[0] != null)
                ShowHint(hintsPool[0]);
        }
        else
        {
            // With nothing queued, or a hint still playing, the item is parked at a fixed local
            // position.
            _achieveController.transform.localPosition = new Vector3(-245, -200, -400);
        }    
    }

    void ShowHint(Achieve achieve)
    {
        _achieveController.glow.enabled = true;
        _achieveController.InitWithAchievment(achieve, true);
        _animation.Play(true, null);
    }

    void OnDestroy()
    {
        Instance = null;

        if (ProfileManager.Instance != null)
        {
            foreach (var achieve in ProfileManager.Instance.Profile.Achieves.Values)
            {
                // A fresh delegate still unsubscribes, because delegates compare by target and
                // method.
                achieve.PropertiesChanged -= new PropertiesChangedEventHandler(Achieve_PropertiesChanged);
            }
        }
    }
}
