/*
 * Keeps the session's wave panel in step with game-state, stage and wave events: the wave counter,
 * the stage timer, the hint label, the optional wave timeline and queue widgets, and the call-wave
 * button. Awake subscribes to the manager events and caches the button's image button and the
 * bonus text field, which every handler then uses. Each frame Update refreshes the stage timer,
 * and on every 60th frame it re-enables the call-wave button once callWaveCooldown seconds of
 * global play time have passed since _nextWaveCooldownTimer. A click calls the next wave and, if
 * that earns a bonus, shows the bonus in place of the icon until its tween finishes. OnDestroy
 * removes the subscriptions.
 */
using System;

using com.fenbenix.td.core;
using com.fenbenix.td.entities.enemies;

using UnityEngine;

using Object = UnityEngine.Object;

public class SessionWavesInfoPanelController : Mediator
{
	public WavesTimeLine wavesTimeLine;
	public WavesQueueLine wavesQueueLine;
	public UILabel hintLabel;
	public UILabel stageTimeLabel;
	public UILabel wavesLabel;
	public UIButtonWithImageController callWaveButton;
	public float callWaveCooldown = 1;
	private UIImageButton _callWaveImageButton;
	private IconTextFieldController _callWaveBonusTextfield;
	private UITweenContainer _callWaveBonusTween;
	/// <summary>
	/// Global play time at which the call-wave cooldown last restarted; Update measures elapsed
	/// time against it, and zero makes the cooldown count from the start of play.
	/// </summary>
	private float _nextWaveCooldownTimer;
	/// <summary>
	/// Last non-null stage from a stage event; a later event with no stage leaves it as it was, and
	/// UpdateStageTime writes nothing while it is null.
	/// </summary>
	private StageSL _currentStage;

	public override void Awake()
	{
		base.Awake();

		// These subscriptions are removed in OnDestroy, guarded by the managers' Exists checks.
		GameManager.Instance.onStateChanged += GameStateHasChanged;

		WavesManager.Instance.onWaveChanged += CurrentWaveHasChanged;
		WavesManager.Instance.onStageChanged += CurrentStageHasChanged;

		if (callWaveButton == null)
			callWaveButton = GameObject.Find("CallWaveButton").GetComponent<UIButtonWithImageController>();

		_callWaveImageButton = callWaveButton.GetComponent<UIImageButton>();

		// The bonus field is found by name under the Mediator's info transform and stays hidden
		// until a call returns a bonus.
		_callWaveBonusTextfield = SearchForGameObject(info.transform, "CallWaveBonus").GetComponent<IconTextFieldController>();
		_callWaveBonusTextfield.Show(false);
		_callWaveBonusTween = _callWaveBonusTextfield.GetComponent<UITweenContainer>();
		// When the bonus tween ends, CallWaveTweenFinished swaps the bonus text back for the
		// button icon.
		_callWaveBonusTween.AllTweensFinished += CallWaveTweenFinished;
	}

	/// <summary>
	/// Game over and win hide the wave widgets and their hints. Reset hides the widgets but shows
	/// their hints, and it also clears the cooldown and restores the default icon. Pause and resume
	/// only reach the queue line.
	/// </summary>
	private void GameStateHasChanged(GameStates state, EventArgs e)
	{
		if (state == GameStates.GameOver || state == GameStates.Win)
		{
			if (wavesTimeLine != null)
			{
				wavesTimeLine.WavesShown = false;
				wavesTimeLine.hintLabel.enabled = false;
			}
			if (wavesQueueLine != null)
			{
				wavesQueueLine.Stop();
				wavesQueueLine.WavesShown = false;
				wavesQueueLine.hintLabel.enabled = false;
			}
			wavesLabel.text = string.Empty;
			callWaveButton.isEnabled = false;
			// The image button's target is set back to its normal sprite before the image button
			// is disabled, so the disabled button shows its normal sprite.
			_callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
			_callWaveImageButton.enabled = false;
		}
		else if (state == GameStates.Reset)
		{
			wavesLabel.text = string.Empty;
			if (wavesTimeLine != null)
			{
				wavesTimeLine.WavesShown = false;
				wavesTimeLine.hintLabel.enabled = true;
			}
			if (wavesQueueLine != null)
			{
				wavesQueueLine.Stop();
				wavesQueueLine.WavesShown = false;
				wavesQueueLine.hintLabel.enabled = true;
			}
			callWaveButton.isEnabled = false;
			_callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
			_callWaveImageButton.enabled = false;
			_nextWaveCooldownTimer = 0;
			callWaveButton.image.spriteName = "waveIco";
			callWaveButton.image.MarkAsChanged();
			callWaveButton.image.MakePixelPerfect();
		}
		else if (state == GameStates.Pause)
		{
			if (wavesQueueLine != null)
				wavesQueueLine.Pause();
		}
		else if (state == GameStates.Resume)
		{
			if (wavesQueueLine != null)
				wavesQueueLine.Resume();
		}
	}

	public override void Start()
	{
		base.Start();

		if (hintLabel == null)
			hintLabel = GameObject.Find("HintLabel").GetComponent<UILabel>();

		if (stageTimeLabel == null)
			stageTimeLabel = GameObject.Find("StageTimeLabel").GetComponent<UILabel>();

		if (wavesLabel == null)
			wavesLabel = GameObject.Find("WavesLabel").GetComponent<UILabel>();

		// The button starts disabled; only Update's cooldown check, or the coroutine below, turns
		// it on.
		callWaveButton.Click += CallNextWave;
		callWaveButton.isEnabled = false;
		_callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
		_callWaveImageButton.enabled = false;

		if (wavesTimeLine != null && wavesTimeLine.WavesShown)
		{
			wavesLabel.text = string.Empty;
			wavesTimeLine.WavesShown = false;
			wavesTimeLine.hintLabel.enabled = true;
		}
		if (wavesQueueLine != null && wavesQueueLine.WavesShown)
		{
			wavesLabel.text = string.Empty;
			wavesQueueLine.WavesShown = false;
			wavesQueueLine.hintLabel.enabled = true;
		}
	}

	public void CurrentStageHasChanged(object sender, StageChangedEventArgs e)
	{
		if (wavesTimeLine != null)
		{
			wavesTimeLine.WaveStates = WavesManager.Instance.StageWaves;
			wavesTimeLine.SetGetPlayTimeFunc(GetPlayTime);
		}
		if (wavesQueueLine != null)
		{
			wavesQueueLine.WaveStates = WavesManager.Instance.StageWaves;
		}

		// With 5 waves in the stage the label reads "0/5"; with none it is cleared.
		string wavesLabelText = e.WaveStates.Length <= 0 ? string.Empty : "0/" + e.WaveStates.Length;

		callWaveButton.isEnabled = false;
		_callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
		_callWaveImageButton.enabled = false;
		// Restarting the cooldown here keeps the button disabled for callWaveCooldown seconds into
		// the new stage.
		_nextWaveCooldownTimer = GetGlobalTime();

		if (null != wavesLabel)
		{
			wavesLabel.text = wavesLabelText;
		}

		// Battle stages show the wave widgets. Other stages show their hints and set the
		// building-phase text instead.
		if (e.CurrentStage != null)
		{
			if (e.CurrentStage.type == StageType.Battle)
			{
				if (wavesTimeLine != null)
				{
					wavesTimeLine.WavesShown = true;
					wavesTimeLine.hintLabel.enabled = false;
				}
				if (wavesQueueLine != null)
				{
					wavesQueueLine.WavesShown = true;
					wavesQueueLine.hintLabel.enabled = false;
				}
			}
			else
			{
				if (wavesTimeLine != null)
				{
					wavesTimeLine.WavesShown = false;
					wavesTimeLine.hintLabel.enabled = true;
				}
				if (wavesQueueLine != null)
				{
					wavesQueueLine.WavesShown = false;
					wavesQueueLine.hintLabel.enabled = true;
				}
				hintLabel.text = Localization.instance.Get("#BUILDING_PHASE");
			}
			_currentStage = e.CurrentStage;
			stageTimeLabel.enabled = true;
			UpdateStageTime();
		}
		else
		{
			stageTimeLabel.enabled = false;
		}

		// The hint is hidden for Level03 when the level's mode is not random, whatever the branch
		// above chose.
		if (LevelManager.Instance.CurrentLevelKey == "Level03" &&
			LevelManager.Instance.CurrentLevel.Mode.IsRandom() == false)
		{
			hintLabel.enabled = false;
		}
	}

	public void CurrentWaveHasChanged(object sender, WaveChangedEventArgs e)
	{
		// The counter is 1-based: waveIndex 2 of 5 waves gives "3/5", and a null wave gives "0/5".
		string wavesLabelText = 
			(e.CurrentWave == null ? "0" : (e.CurrentWave.waveIndex + 1).ToString()) + 
			"/" + 
			e.WaveStates.Length;

		if (e.CurrentWave != null)
		{
			callWaveButton.isEnabled = false;
			_callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
			_callWaveImageButton.enabled = false;

			_nextWaveCooldownTimer = GetGlobalTime();

			// The button icon previews the upcoming wave: the wave's own icon if set, else the
			// default icon of its enemy type, else "waveIco" when no next wave exists.
			if (WavesManager.Instance.NextWaveState != null && WavesManager.Instance.NextWaveState.Wave != null)
			{
				if (WavesManager.Instance.NextWaveState.Wave.icon != null)
				{
					callWaveButton.image.spriteName = WavesManager.Instance.NextWaveState.Wave.icon;
				}
				else
				{
					callWaveButton.image.spriteName =
						ResourceManager.Instance.Creeps.GetEntityWithName(WavesManager.Instance.NextWaveState.Wave.enemyType).defaultIcon;
				}
			}
			else
			{
				callWaveButton.image.spriteName = "waveIco";
			}

			callWaveButton.image.MarkAsChanged();
			callWaveButton.image.MakePixelPerfect();
		}
		else
		{
			_nextWaveCooldownTimer = 0;
		}

		if (null != wavesLabel)
		{
			wavesLabel.text = wavesLabelText;
		}

		// Any wave event reveals the wave widgets, even when the stage event hid them.
		if (wavesTimeLine != null && !wavesTimeLine.WavesShown)
		{
			wavesTimeLine.WavesShown = true;
			wavesTimeLine.hintLabel.enabled = false;
		}
		if (wavesQueueLine != null && !wavesQueueLine.WavesShown)
		{
			wavesQueueLine.WavesShown = true;
			wavesQueueLine.hintLabel.enabled = false;
		}

		if (e.CurrentWave != null)
		{
			if (wavesTimeLine != null)
			{
				wavesTimeLine.BlinkIcon(e.CurrentWave);
			}
			if (wavesQueueLine != null)
			{
				wavesQueueLine.BlinkIcon(e.CurrentWave);
			}
		}
	}

	public override void Update()
	{
		base.Update();

		UpdateStageTime();

		// All conditions are checked only on every 60th frame, so enabling can lag by up to 59
		// frames. With callWaveCooldown 1, a timer of 10.0 and a global time of 11.2, the elapsed
		// 1.2 exceeds 1 and the button is enabled.
		if (Time.frameCount % 60 == 0 &&
			GameManager.Instance.currentGameState == GameStates.Play &&
			!callWaveButton.isEnabled &&
			GetGlobalTime() - _nextWaveCooldownTimer > callWaveCooldown &&
			WavesManager.Instance.CheckWaveCountLimitaionForNextWaveCall())
		{
			callWaveButton.isEnabled = true;
			_callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
			_callWaveImageButton.enabled = true;
		}
	}

	private void UpdateStageTime()
	{
		if (_currentStage != null)
		{
			// With a stage time of 30 and StageTime 12.4, the label shows 18 (17.6 rounded) plus
			// the seconds-left text. It is clamped at 0 once the stage overruns, and the
			// place-tower text is shown while WavesManager is inactive.
			stageTimeLabel.text = WavesManager.Instance.isActive ?
				Math.Max(Math.Round(_currentStage.time - WavesManager.Instance.StageTime), 0) + Localization.instance.Get("#SECONDS_LEFT") :
				Localization.instance.Get("#PLACE_TOWER");
		}
	}

	private void CallNextWave(object sender, EventArgs e)
	{
		// The icon is disabled while a bonus is on show, so clicks during that time are ignored.
		if (callWaveButton.image.enabled)
		{
			callWaveButton.isEnabled = false;

			_nextWaveCooldownTimer = GetGlobalTime();

			// && binds tighter than ||, so a current stage alone is enough; without one, a next
			// wave must exist and the limit check must pass.
			if (_currentStage != null || WavesManager.Instance.NextWaveState != null && WavesManager.Instance.CheckWaveCountLimitaionForNextWaveCall())
			{
				_callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
				_callWaveImageButton.enabled = false;

				_callWaveBonusTween.Play(false);

				int bonus = WavesManager.Instance.CallNextWave();

				GameManager.Instance.SetPlayState(GamePlayStates.None);

				// A positive bonus replaces the icon with its number until the tween finishes.
				// Provocation runs only if another wave remains and a session state exists.
				if (bonus > 0)
				{
					callWaveButton.image.enabled = false;

					_callWaveBonusTextfield.label.text = bonus.ToString();
					_callWaveBonusTextfield.Show(true);

					if (WavesManager.Instance.NextWaveState != null && GameManager.Instance.SessionState != null)
					{
						GameManager.Instance.SessionState.Provocation();
					}
				}
			}
		}
	}

	private void CallWaveTweenFinished(object sender, EventArgs e)
	{
		callWaveButton.image.enabled = true;
		_callWaveBonusTextfield.Show(false);
	}

	/// <summary>
	/// Coroutine that waits callWaveCooldown seconds and then enables the button, but only if a
	/// next wave existed when it started.
	/// </summary>
	private System.Collections.IEnumerator RunCallWaveCooldown()
	{
		if (WavesManager.Instance.NextWaveState != null)
		{
			yield return new WaitForSeconds(callWaveCooldown);
			callWaveButton.isEnabled = true;
			_callWaveImageButton.target.spriteName = _callWaveImageButton.normalSprite;
			_callWaveImageButton.enabled = true;
		}
		yield return null;
	}

	/// <summary>
	/// Handed to the timeline as its clock. The stage time differs from the global time that the
	/// cooldown uses.
	/// </summary>
	private float GetPlayTime()
	{
		return WavesManager.Instance.StageTime;
	}

	private float GetGlobalTime()
	{
		return WavesManager.Instance.GlobalPlayTime;
	}

	private void OnDestroy()
	{
		if (GameManager.Exists)
		{
			GameManager.Instance.onStateChanged -= GameStateHasChanged;
		}

		if (WavesManager.Exists)
		{
			WavesManager.Instance.onWaveChanged -= CurrentWaveHasChanged;
			WavesManager.Instance.onStageChanged -= CurrentStageHasChanged;
		}
	}
}
