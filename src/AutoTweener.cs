/*
 * Plays every UITweener under this object as one group, forward or back, and reports whether any
 * are still running. Awake collects the tweeners and routes their finish callbacks to
 * OnTweenerFinished, which counts completions. Play sets the count to zero, so IsPlaying stays
 * true until all of them have reported.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class AutoTweener : MonoBehaviour
{
    public UITweener[] tweens;

    /// <summary>
    /// Maps a tween type to its case in Play. The lookup uses the exact runtime type, so a tweener
    /// whose type is not a key here makes Play throw KeyNotFoundException.
    /// </summary>
    public static System.Collections.Generic.Dictionary<Type, int> TweensTypeDict = new Dictionary<Type, int>()
    {
        {typeof(TweenPosition),0},
        {typeof(TweenScale),1},
        {typeof(TweenRotation),2},
        {typeof(TweenColor),3},
        {typeof(TweenTransform),4},
    };

    private int _size = 0;
    private int _finishedCount = 0;
    private bool _isForward = true;

    private void Awake()
    {
        tweens = GetComponentsInChildren<UITweener>();
        _size = tweens.Length;

        foreach (var t in tweens)
        {
            t.eventReceiver = gameObject;
            t.callWhenFinished = "OnTweenerFinished";
        }

        // Starting at the total makes IsPlaying false before the first Play.
        _finishedCount = _size;
    }

    public bool IsPlaying
    {
        get
        {
            return _finishedCount < _size;
        }

    }

    public void Play(bool isForward)
    {
        _finishedCount = 0;
        // The direction is applied by swapping each from/to pair only when it differs from the
        // previous call. For example, a tween from A to B becomes B to A after Play(false) follows
        // a forward play, and a second Play(false) leaves it as B to A.
        bool swap = isForward != _isForward;
        _isForward = isForward;

        for (int i = 0; i < _size; i++)
        {
            switch (TweensTypeDict[tweens[i].GetType()])
            {
                case 0: //Position
                    TweenPosition tp = (TweenPosition)tweens[i];
                    tp.Reset();
                    Vector3 tmpVector = tp.from;
                    Vector3 tmpVectorTwo = tp.to;
                    tp.from = swap ? tmpVectorTwo : tmpVector;
                    tp.to = swap ? tmpVector : tmpVectorTwo;
                    break;
                case 1: //Scale
                    TweenScale ts = (TweenScale)tweens[i];
                    ts.Reset();
                    Vector3 tmpVectorS1 = ts.from;
                    Vector3 tmpVectorS2 = ts.to;
                    ts.from = swap ? tmpVectorS2 : tmpVectorS1;
                    ts.to = swap ? tmpVectorS1 : tmpVectorS2;
                    break;
                case 2: //Rotation
                    TweenRotation tr = (TweenRotation)tweens[i];
                    tr.Reset();
                    Vector3 tmpVectorR1 = tr.from;
                    Vector3 tmpVectorR2 = tr.to;
                    tr.from = swap ? tmpVectorR2 : tmpVectorR1;
                    tr.to = swap ? tmpVectorR1 : tmpVectorR2;
                    break;
                case 3: //Color
                    TweenColor tc = (TweenColor)tweens[i];
                    tc.Reset();
                    Color tmpColor = tc.from;
                    Color tmpColorTwo = tc.to;
                    tc.from = swap ? tmpColorTwo : tmpColor;
                    tc.to = swap ? tmpColor : tmpColorTwo;
                    break;
            }

            // Re-enables every tweener so it runs again, whatever its type.
            tweens[i].enabled = true;
        }
    }

    protected void OnTweenerFinished(UITweener sender)
    {
        // Counts one per callback. IsPlaying only compares this count with the number of tweeners.
        _finishedCount++;
    }
}
