/*
 * Blinks a GameObject by chaining iTween fades, with the completion callbacks named by string
 * driving each next step. BlinkObjectWithCount resets the counter and starts with BlinkFadeOut, a
 * zero-time FadeFrom. Its callback OnFadeOutComplete counts, optionally waits _blinkDelay, then
 * calls BlinkFadeIn, which fades to alpha 0 over _fadeDuration and loops back through
 * OnFadeInComplete.
 */
using System;
using System.Collections;
using UnityEngine;

public class Blinker : MonoBehaviour{
	
	private float _blinkDelay;
	private int _blinkCount;
	private float _fadeDuration = 0.5f;
	
	private GameObject _blinkObject;
	
	private iTween.EaseType _easeType = iTween.EaseType.linear;
	
	public event EventHandler onBlinkDone;
	
	public float BlinkDelay{
		set { _blinkDelay = value; }
	}
	
	public float FadeDuration{
		set { _fadeDuration = value; }
	}
	
	public iTween.EaseType EaseType{
		set { _easeType = value; }
	}
	
	private int _blinkCounter;
	
	/// <summary>
	/// Blinks the object using iTweenRenderer.FadeTo method. 
	/// blinkObject must have UITexture using for gui renderer
	/// </summary>
	public void BlinkObjectWithCount(GameObject blinkObject, int blinkCount){
		if(null == blinkObject){
			return;
		}
		
		_blinkObject = blinkObject;
		_blinkCounter = 0;
		_blinkCount = blinkCount;
		
		this.BlinkFadeOut();
	}
	
	private void BlinkFadeIn(){
		iTween.FadeTo(_blinkObject, 
						iTween.Hash("alpha", 0f, 
						"time", _fadeDuration,
						"easeType", _easeType,
						"oncomplete", "OnFadeInComplete"));
	}
	
	private void BlinkFadeOut(){
		iTween.FadeFrom(_blinkObject, 
						iTween.Hash(	"alpha", 1,
										"amount", 0f,
										"time", 0f,
										"oncomplete", "OnFadeOutComplete"));
	}
	
	void OnFadeInComplete(){		
		this.BlinkFadeOut();
	}
	
	void OnFadeOutComplete(){
		// Because of the pre-increment, OnFadeOutComplete runs blinkCount+1 times: with blinkCount
		// 2 the counter reaches 3 on the third call and the sequence ends. A count of zero or less
		// never ends, so it keeps blinking until the component is disabled.
		if(++_blinkCounter > _blinkCount && _blinkCount > 0){
			if(null != onBlinkDone){
				onBlinkDone(this, System.EventArgs.Empty);
			}
			
			iTween.FadeFrom(_blinkObject, 
							iTween.Hash("alpha", 0f,
										"amount", 1f,
										"time", 0f));
			iTween.Stop(_blinkObject);
			
			Destroy(this);
		} else {
			if(_blinkDelay > 0){
				StartCoroutine(BlinkDelayCoroutine());
			} else {
				this.BlinkFadeIn();
			}
		}
	}
	
	IEnumerator BlinkDelayCoroutine(){
		yield return new WaitForSeconds(_blinkDelay);
		this.BlinkFadeIn();
	}
	
	void OnDisable (){
		if(null != _blinkObject){
			iTween.Stop(_blinkObject);
		}
		Destroy(this);
	}
}
