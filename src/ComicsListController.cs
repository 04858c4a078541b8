/*
 * Drives one page of a comic, with ComicsFrameAnimation holding each frame's tween container,
 * delay and optional voice name. CalcDelay turns the frames' durations into start offsets,
 * stretching a frame to its voice clip length plus one second, and sets holdTime to the total.
 * UpdateByTime starts each frame once its offset has passed, while EndAnimation counts finished
 * containers. The page reports ready when every frame has finished and holdTime has passed.
 * ShowAllFrame shows or hides all frames, instantly when duration is 0. Setting makeHD doubles the
 * children's layout on the next Update.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ComicsFrameAnimation
{
	public UITweenContainer frameTweenContainer;
	public float delay;
	public string voiceName;
	public bool soundAmbient;
    
	/// <summary>
	/// Set once the frame has been started for the current showing; ShowAllFrame resets it.
	/// </summary>
	[HideInInspector]
    public bool ready = false;
}

public class ComicsListController : MonoBehaviour 
{
	[HideInInspector]
	public float holdTime;
    public List<ComicsFrameAnimation> frameList;
	public bool makeHD;	
	public BaseSoundMediator currentVoice;
	/// <summary>
	/// Counts the frames whose tween container raised AllTweensFinished since the page was last
	/// hidden.
	/// </summary>
	int _countReady;
	
	void Awake()
	{
	}
	
	void OnDestroy()
	{
		if (null != currentVoice)
		{
			currentVoice.Release(true);
		}
	}

	//return true if all animation end
	public bool UpdateByTime(float time)
	{
		foreach (ComicsFrameAnimation cur in frameList)
		{
			// A frame starts on the first call where time exceeds its offset, and its color tweens
			// are forced to no delay and a 1s duration.
			if ((cur.delay < time) && (!cur.ready))
			{
				foreach (UITweenContainer.TargetTweenColor tween in cur.frameTweenContainer.colorTweens)
				{
					tween.delay = 0;
					tween.duration = 1;
				}

				if (AudioManager.Instance && !string.IsNullOrEmpty(cur.voiceName))
				{
					// Starting a new voice releases the previous one, so a page plays one voice at
					// a time.
					if (null != currentVoice)
					{ 
						currentVoice.Release();
					}
					currentVoice = AudioManager.Instance.Play2DVoice("Comics/" + 
						Application.loadedLevelName.Replace("_H640", string.Empty) + "/" + cur.voiceName, true, 0);
				}

				cur.frameTweenContainer.Play(false);
				// The handler is added each time a frame starts and removes itself in EndAnimation
				// after firing once.
				cur.frameTweenContainer.AllTweensFinished += new System.EventHandler(EndAnimation);
				cur.ready = true;
                cur.frameTweenContainer.gameObject.SetActive(false);
                cur.frameTweenContainer.gameObject.SetActive(true);
                 //Если перезапускать на нажатие А, то вовремя таймера не будет повторяться анимация, только на первом кадре
            }
		}
		// Example: with 3 frames and holdTime 6.5, the page is ready only after all three
		// containers have finished and time exceeds 6.5.
		if ((_countReady == frameList.Count) && (time > holdTime))
		{
			if (currentVoice != null)
			{
				currentVoice.Release();
			}
			return true;
		}
		return false;
	}
	
	public void EndAnimation(object sender, System.EventArgs e)
	{
 	    UITweenContainer ctlr = (UITweenContainer)sender;
		ctlr.AllTweensFinished -= this.EndAnimation;
		_countReady++;
	}

	public float CalcDelay(float baseDelay)
	{
		foreach (ComicsFrameAnimation cur in frameList)
		{
			// Example with baseDelay 0: a frame with delay 2 and no voice gets offset 0, bringing
			// base to 2; a next frame whose 3.5s voice is found gets offset 2, bringing base to
			// 6.5, which becomes holdTime. Each frame's delay is overwritten with its offset.
			float delay = cur.delay;
			if ((!string.IsNullOrEmpty(cur.voiceName)) && (AudioManager.Instance))
			{
				AudioClip voice = Library.Instance.GetVoiceByName(
					"Comics/" + Application.loadedLevelName.Replace("_H640", string.Empty) + "/" + cur.voiceName + "_" + Localization.instance.currentLanguage, true);
				if (voice != null)
                    delay = voice.length + 1f;
			}
			cur.delay = baseDelay;
	        baseDelay += delay;
		}
		holdTime = baseDelay;
		return baseDelay;
	}
	
	void Update()
	{
		if (makeHD)
		{
			ArrangeGUI();
			makeHD = false;
		}
	}

	void ArrangeGUI()
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			var child = transform.GetChild(i);
			// Doubles each child's x and y while keeping z, resets its scale to 1, and attaches a
			// LabelView tied to that child if it holds a label.
			child.localPosition = new Vector3(child.localPosition.x * 2f, child.localPosition.y * 2f, child.localPosition.z);

			child.localScale = new Vector3(1f, 1f, 1f);
		
			var label = child.GetComponentInChildren<UILabel>();
			if (label)
			{
				var labelView = label.gameObject.AddComponent<LabelView>();
				labelView.ownerScale = child;
			}
		}
	}
	
	public void ShowAllFrame(bool show, float duration, float delay)
	{
		// Hiding resets _countReady so the page's finished frames can be counted again when it is
		// shown.
		if (!show)
		{
			_countReady = 0;
		}
		
		foreach (ComicsFrameAnimation cur in frameList)
		{
			foreach (UITweenContainer.TargetTweenColor tween in cur.frameTweenContainer.colorTweens)
			{
				tween.delay = delay;
				tween.duration = duration;
			}
			// Duration 0 sets the widgets straight to the tween's to color when showing, or its
			// from color when hiding, without playing the tweens.
			if (duration == 0)
			{
				foreach (UITweenContainer.TargetTweenColor tween in cur.frameTweenContainer.colorTweens)
				{
	                var widget = tween.target.GetComponent<UIWidget>();
					if (show)
                        widget.color = tween.to;
					else
						widget.color = tween.from;
				}
			}
			else
			{
				cur.frameTweenContainer.Play(!show);
                cur.frameTweenContainer.gameObject.SetActive(false);
                cur.frameTweenContainer.gameObject.SetActive(true);
            }
			cur.ready = show;
		}
	}
}
