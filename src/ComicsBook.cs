/*
 * Plays a comic as a sequence of ComicsListController pages. Start hides every page, lays out each
 * page's frame delays from zero and starts the background music. Update then advances a per-page
 * timer and moves on when the current page reports ready, with the last page calling EndComics.
 * StopAnimation skips timed playback into a manual STOP mode where each call reveals the next
 * page, and once in END it calls LoadNext, which hands control to LevelManager. Replay rewinds to
 * the first page and the music, and each state change also refreshes the pad helper when a pad is
 * connected.
 */
using UnityEngine;
using System.Collections.Generic;

public class ComicsBook : MonoBehaviour
{
	/// <summary>
	/// PLAY is timed playback driven by Update, STOP is manual paging after a skip, and END is
	/// reached after the last page and waits for LoadNext.
	/// </summary>
	public enum ComicsState
	{
		PLAY,
		STOP,
		END,
	}

	public AudioClip musicBackground;
	BaseSoundMediator _currentMusic;
	
	float _time;
	int _currentList;
	int _listCount;
	ComicsState _state;
	public List<ComicsListController> lists;
	public UITweenContainer tweenContainer;
	GameObject ButtonStopAnim;
	PadControllerClick _buttonStopAnim;
	GameObject ButtonRestart;
	PadControllerClick _buttonRestart;
	GameObject ButtonCont;
	PadControllerClick _buttonCont;
    private Dictionary<GamePadButtons, string> config;

    void Start()
	{
		// Pad buttons and config are set up only when a pad is connected; otherwise config stays
		// null, and Replay and EndComics touch it only under the same check.
		if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
		{
			ButtonStopAnim = GameObject.Find("ButtonStopAnim");
			if (ButtonStopAnim != null)
			{
				_buttonStopAnim = ButtonStopAnim.AddComponent<PadControllerClick>();
				_buttonStopAnim.Key = ControllerButtons.BUTB;
			}

			ButtonRestart = GameObject.Find("RestarButton");
			if (ButtonRestart != null)
			{
				_buttonRestart = ButtonRestart.AddComponent<PadControllerClick>();
				_buttonRestart.Key = ControllerButtons.BUTX;
			}
			ButtonCont = GameObject.Find("ContinueButton");
			if (ButtonCont != null)
			{
				_buttonCont = ButtonCont.AddComponent<PadControllerClick>();
				_buttonCont.Key = ControllerButtons.BUTA;
			}
            config = new Dictionary<GamePadButtons, string>();
            config.Add(GamePadButtons.B, "Skip");
            MessageBoxManager.Instance.ShowPadHelper("ComicsBook", config, MessageBoxManager.PadHelpPriorities.Top, true);
        }

		_time = 0;
		_currentList = 0;
		_listCount = lists.Count;
		_state = ComicsState.PLAY;

		foreach (ComicsListController cur in lists)
		{
			// Duration 0 hides each page instantly, and CalcDelay(0) makes every page's frame
			// delays start from zero, which matches Update resetting _time for each page.
			cur.ShowAllFrame(false, 0, 0);
			cur.CalcDelay(0);
		}

		// If CamContainer or its camera is missing, Start returns with no music, leaving
		// _currentMusic null; the null checks in Replay, LoadNext and OnDestroy cover that case.
		if (AudioManager.Instance)
		{
            GameObject go = GameObject.Find("CamContainer");
            if (go == null)
                return;
            Camera cam = go.GetComponentInChildren<Camera>();
            if (cam == null)
                return;
            AudioManager.Instance.EndAudio(true,true,true,true); 
            _currentMusic =  AudioManager.Instance.Play(musicBackground, cam.transform, AudioManager.Instance.CurrentMusicVolume, 1f, false);
		}
	}
	
	void Update()
	{
		if (_state == ComicsState.PLAY)
		{
			_time += Time.deltaTime;
			// _time counts seconds since the current page began; UpdateByTime returns true once
			// every frame's tweens have finished and the page's holdTime has passed.
			bool ready = lists[_currentList].UpdateByTime(_time);
			if (ready)
			{
				// Example with 3 pages: pages 0 and 1 fade out over 1s and advance with _time
				// reset, while page 2 becoming ready calls EndComics, whose END state stops Update
				// from doing anything more.
				if (_currentList < _listCount - 1) //not last frame
				{
					lists[_currentList].ShowAllFrame(false, 1, 0);
					_currentList++;
					_time = 0;
				}
				else if (_currentList == _listCount - 1) //last
				{
					EndComics();
				}
			}
		}
	}

	public void StopAnimation()
	{
		if (_state == ComicsState.STOP) //show next text
		{
			// In STOP mode each call fades the current page out and the next one in over 0.1s and
			// releases the current voice; on the last page it ends the comic instead.
			if (_currentList != _listCount - 1) // not last
			{
				lists[_currentList].ShowAllFrame(false, 0.1f, 0);
				if (lists[_currentList].currentVoice)
				{
					lists[_currentList].currentVoice.Release(true);
				}

				_currentList++;
				lists[_currentList].ShowAllFrame(true, 0.1f, 0);
			}
			else //last button pressed
			{
				EndComics();
			}

		}
		else if (_state == ComicsState.END)
		{
            // After the comic has ended, the next call leaves the comic.
            LoadNext();
        }
		else if (_state != ComicsState.END) //Skip animation
		{
			// Reached only from PLAY: every page is hidden instantly, the current page fades in
			// over 1s, its voice is released, and later calls page manually.
			_state = ComicsState.STOP;

			foreach (ComicsListController cur in lists)
			{
				cur.ShowAllFrame(false, 0, 0);
			}

			lists[_currentList].ShowAllFrame(true, 1f, 0);

			if (null != lists[_currentList].currentVoice)
			{
				lists[_currentList].currentVoice.Release(true);
			}
		}
	}
	
	public void Replay()
	{
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            config.Clear();
            config.Add(GamePadButtons.B, "Skip");
            MessageBoxManager.Instance.ShowPadHelper("ComicsBook", config, MessageBoxManager.PadHelpPriorities.Update, true);

        }
        // Fades out whichever page is showing, replays the container tweens, and restarts from
        // page 0; the music clip is rewound to time 0 and played again.
        lists[_currentList].ShowAllFrame(false, 0.5f, 0);
		tweenContainer.Play(true);
		_currentList = 0;
		_time = 0;
		_state = ComicsState.PLAY;

		if (_currentMusic != null)
		{
			_currentMusic.Source.time = 0;
			_currentMusic.Source.Play();
		}
	}
	
	public void EndComics()
	{
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            config.Clear();
            // Lists A with an empty label alongside the continue and restart labels on B and X.
            config.Add(GamePadButtons.A, string.Empty);
            config.Add(GamePadButtons.B, Localization.Localize("#BTN_CONTINUE"));
            config.Add(GamePadButtons.X, Localization.Localize("#RESTART_COMICS"));

            MessageBoxManager.Instance.ShowPadHelper("ComicsBook", config, MessageBoxManager.PadHelpPriorities.Update, true);
        }

        tweenContainer.Play(false);
		_state = ComicsState.END;
	
		//release all voices
		foreach (ComicsListController cur in lists)
		{
			if (null != cur.currentVoice)
			{
				cur.currentVoice.Release(true);
			}
		}
	}

    public void LoadNext()
    {
        if (PadControllerManager.Exists && PadControllerManager.Instance.PadCount() > 0)
        {
            MessageBoxManager.Instance.HidePadHelper("ComicsBook");
        }

        if (_currentMusic != null)
        {
            _currentMusic.Release(true);
        }

        if (LevelManager.Instance != null)
        {
            // The tutorial statistics event is sent only when the current level key is Level01 and
            // a StatisticManager exists.
            if (LevelManager.Instance.CurrentLevelKey == "Level01" && StatisticManager.Exists)
                StatisticManager.Instance.SendTutorialEvent("1_Comics_next", string.Empty);

            LevelManager.Instance.CheckIntroStart();
        }
    }

	/// <summary>
	/// Releases the music if it was started, then clears the Library's session FX, UI FX and
	/// resource pools.
	/// </summary>
	void OnDestroy()
    {
        if (_currentMusic != null)
        {
            _currentMusic.Release(true);
        }
        if (Library.Instance != null)
		{
			Library.Instance.CleanSessionFXPool();
			Library.Instance.CleanUIFXPool();
			Library.Instance.CleanResources();
		}
	}
}
