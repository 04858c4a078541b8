/*
 * Central audio service for the game: it keeps a pool of reusable sound objects and routes every
 * music, ambient, sound-effect and voice request through the Play overloads, which take a free
 * pooled object, position it and start its AudioSource. Start loads mute flags and volumes from
 * PlayerPrefs, falling back to GlobalPreferences defaults. The volume and mute setters then push
 * each change to NGUI and to every busy pooled source of the matching type through UpdateVolume.
 * StartMusic swaps level or menu themes with optional fades, and GAME_MUSIC relies on WarmUpMusic
 * having cached the clips first. LateUpdate plays random tower voice lines on a timer while
 * gameplay is running and at least one voice group is registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using com.fenbenix.td.level;
using com.fenbenix.td.utils;
using com.fenbenix.td.utils.pool;
using com.fenbenix.td.core;

public class AudioManager : Mediator {
	/// <summary>
	/// Volume change applied per frame by Fade. At 0.01 per frame, rising from 0 to 0.5 takes about
	/// 50 frames.
	/// </summary>
	public const float FADE_SPEED = 0.01f;

	/// <summary>
	/// Per-key theme entries, matched by levelKey, that hold the relative music and ambient volumes
	/// for a level or menu.
	/// </summary>
	public GameMusicLib[] gameThemeList;

	bool _musicMute = false;
	float _musicVolume = 0.5f;
	bool _soundMute = false;
	float _soundVolume = 0.5f;
	bool _voiceMute = false;
	float _voiceVolume = 0.5f;

	GameObject mainCam;
	public static AudioManager Instance { get; private set; }
	public static bool Exists { get { return Instance != null; } }

	//Camera for GUI sounds and events
	Camera cam;
	Transform camTransform;


	/// <summary>
	/// Multipliers taken from the active GameMusicLib entry. UpdateVolume and StartMusic apply them
	/// to MUSIC (music volume) and AMBIENT (sound volume) sources.
	/// </summary>
	float heshRelativeVolumeMusic = 1.0f;
	float heshRelativeVolumeAmbient = 0.5f;

	/// <summary>
	/// Set by PauseAudio. While true, PlayEvent starts new pausable effects already paused.
	/// </summary>
	bool _pauseSound = false;
	/// <summary>
	/// Gate for the idle/combat voice chatter in LateUpdate. No voice lines are scheduled while it
	/// is false.
	/// </summary>
	public bool towerSounds = false;

    /// <summary>
    /// Wait in milliseconds before the next voice line, measured from _lastVoiceCall, which is
    /// stored in seconds of Time.time.
    /// </summary>
    int _nextVoiceTimeout = 0;
    float _lastVoiceCall = 0f;

	/// <summary>
	/// Registered voice group prefixes. LateUpdate picks one at random, so a group added twice is
	/// picked twice as often.
	/// </summary>
	List<string> _voiceGroups = new List<string>();
	// Need to prevent reload music and ambient
	AudioClip _cachedMusicClip;
	AudioClip _cachedAmbientClip;
	/// <summary>
	/// Holds every sound object. Busy objects are the ones currently playing, and UpdateVolume,
	/// PauseAudio and EndAudio walk them to find sources by AudioType.
	/// </summary>
	ReusableObjectPool<BaseSoundMediator> _soundGOPool;
	public ReusableObjectPool<BaseSoundMediator> SoundGOPool { get { return _soundGOPool; } }
	bool _inited = false;

	/// <summary>
	/// Bounds of the random voice interval in milliseconds. With the defaults the wait falls
	/// between 30000 and 89999 ms.
	/// </summary>
	public int maxVoiceTimeoutMS = 90000;
	public int minVoiceTimeoutMS = 30000;
    public int minNoScaleTimeoutMS = 30000;
	/// <summary>
	/// Divisor for the placed tower count that LateUpdate passes to CalcNextVoiceTimeout.
	/// </summary>
	public float towerAmountScaling = 2f;

	/// <summary>
	/// Instance is assigned before base.Awake so anything run from the base can already reach
	/// AudioManager.Instance. The main camera must exist here, because its transform is the default
	/// emitter for sounds with no emitter.
	/// </summary>
	public override void Awake() {
		Instance = this;
		base.Awake();
		mainCam = Camera.main.gameObject;
		if(null == camTransform) {
			camTransform = Camera.main.transform;
		}
		WarmUp();
	}

	/// <summary>
	/// Pre-creates eleven sound objects (indices 0 through 10). The pool's creator builds more on
	/// demand with a non-null argument, naming each new object after the pool's current size.
	/// </summary>
	public override void WarmUp() {
		base.WarmUp();

		LinkedList<BaseSoundMediator> objects = new LinkedList<BaseSoundMediator>();
		for (int i = 0; i <= 10; i++) {
			objects.AddLast(CreateSoundObject(i));
		}

		_soundGOPool = new ReusableObjectPool<BaseSoundMediator>(
			new DefaultCreator<BaseSoundMediator>((arg) => (arg != null ? CreateSoundObject(_soundGOPool.Size) : null)),
			objects);
	}

	/// <summary>
	/// Seeds any missing PlayerPrefs key from GlobalPreferences, then reads the keys back. Mute
	/// flags are parsed before the volumes are assigned because the volume setters check the mute
	/// flags.
	/// </summary>
	public override void Start() {
		base.Start();

		if(!PlayerPrefs.HasKey("soundMute"))
			PlayerPrefs.SetString("soundMute", GlobalPreferences.ForceInstance.GetValue("soundMute").ToString());


		if(!PlayerPrefs.HasKey("musicMute"))
			PlayerPrefs.SetString("musicMute", GlobalPreferences.ForceInstance.GetValue("musicMute").ToString());

		if(!PlayerPrefs.HasKey("voiceMute"))
			PlayerPrefs.SetString("voiceMute", GlobalPreferences.ForceInstance.GetValue("voiceMute").ToString());



		if(!PlayerPrefs.HasKey("soundVolume"))
			PlayerPrefs.SetFloat("soundVolume", GlobalPreferences.ForceInstance.GetValue("soundVolume").ToFloat());

		if(!PlayerPrefs.HasKey("musicVolume"))
			PlayerPrefs.SetFloat("musicVolume", GlobalPreferences.ForceInstance.GetValue("musicVolume").ToFloat());

		if(!PlayerPrefs.HasKey("voiceVolume"))
			PlayerPrefs.SetFloat("voiceVolume", GlobalPreferences.ForceInstance.GetValue("voiceVolume").ToFloat());



		// A stored mute string that bool.TryParse rejects is replaced by the GlobalPreferences
		// default and written back, so the next start parses cleanly.
		if(!bool.TryParse(PlayerPrefs.GetString("soundMute"), out _soundMute)) {
			_soundMute = GlobalPreferences.ForceInstance.GetValue("soundMute").ToBool();
			PlayerPrefs.SetString("soundMute", _soundMute.ToString());
		}

		if(!bool.TryParse(PlayerPrefs.GetString("musicMute"), out _musicMute)) {
			_musicMute = GlobalPreferences.ForceInstance.GetValue("musicMute").ToBool();
			PlayerPrefs.SetString("musicMute", _musicMute.ToString());
		}

		if(!bool.TryParse(PlayerPrefs.GetString("voiceMute"), out _voiceMute)) {
			_voiceMute = GlobalPreferences.ForceInstance.GetValue("voiceMute").ToBool();
			PlayerPrefs.SetString("voiceMute", _voiceMute.ToString());
		}


		// Assigning through the properties, not the fields, also updates NGUITools, rewrites
		// PlayerPrefs and refreshes any sources already playing.
		SoundVolume = PlayerPrefs.GetFloat("soundVolume");
		MusicVolume = PlayerPrefs.GetFloat("musicVolume");
		VoiceVolume = PlayerPrefs.GetFloat("voiceVolume");
	}

	public override void LateUpdate() {
		base.LateUpdate();

        // The elapsed time is compared in milliseconds. For example, with _lastVoiceCall at 10 s
        // and Time.time at 45 s, 35000 exceeds a 30000 timeout, so a voice line is attempted.
        if (GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Play &&
            Library.Instance.SoundsByLocal(Localization.instance.currentLanguage)!= null &&
		    towerSounds && _voiceGroups.Count > 0 && 
     		(Time.time*1000 - _lastVoiceCall*1000) > _nextVoiceTimeout ) {
			if (GameManager.Instance.currentPlayState == GamePlayStates.None &&
				GameManager.Instance.currentGameState != GameStates.Pause &&
			    GameManager.Instance.currentGameState != GameStates.StageOver &&
			    GameManager.Instance.currentGameState != GameStates.GameOver &&
			    GameManager.Instance.currentGameState != GameStates.Win && 
                GameManager.Instance.currentGameState != GameStates.Lose &&
				!NotificationManager.Instance.IsCutscene &&
				!NotificationManager.Instance.IsDialog &&
			    MapManager.Instance != null &&
			    MapManager.Instance.placedTowers != null &&
			    Camera.main != null) {
				
				System.Random rnd = new System.Random();
				string voiceGroup = _voiceGroups[rnd.Next(_voiceGroups.Count)];
				string voiceState = "idle";
				// The state is "combat" if any placed tower's shooter has a current target,
				// otherwise "idle". It forms the key suffix, so a group "g" looks up "g_combat" or
				// "g_idle".
				for(int i = 0; i < MapManager.Instance.placedTowers.Count; i++) {
					if(null != MapManager.Instance.placedTowers[i].shooter && MapManager.Instance.placedTowers[i].shooter.currentEnemyToShoot != null) {
						voiceState = "combat";
						break;
					}
				}
				if(Library.Instance.SoundsByLocal(Localization.instance.currentLanguage).Dict.ContainsKey(voiceGroup + "_" + voiceState)) {
					LibrarySound[] sounds = Library.Instance.SoundsByLocal(Localization.instance.currentLanguage).Dict[voiceGroup + "_" + voiceState];
					if(sounds != null) {
						if(sounds.Length > 0) {
							if(null == camTransform) {
								camTransform = Camera.main.transform;
							}
							// A random clip from the matching localized set plays at the current
							// voice volume from the camera transform, since Play receives a null
							// emitter.
							LibrarySound sound = sounds[rnd.Next(sounds.Length)];
							BaseSoundMediator voiceSO = Play(sound.source, null, CurrentVoiceVolume);
							voiceSO.AudioTypeValue = AudioType.VOICE;
						}
						else {
							com.fenbenix.td.utils.Logger.LogInfo("sound pool is empty!");
						}
					}
					else {
						com.fenbenix.td.utils.Logger.LogInfo("sound pool is null!");
					}
				}
				// The next interval is scheduled after every attempt, even when the key is
				// missing, so a missing entry does not cause a retry on every frame.
				CalcNextVoiceTimeout(MapManager.Instance.placedTowers.Count/towerAmountScaling, false);
			}
		}
	}

    /// <summary>
    /// Picks minVoiceTimeoutMS plus a random offset below the min–max span, then raises the result
    /// to minNoScaleTimeoutMS. The first call divides by 3 after that floor is applied, so a 30000
    /// result becomes 10000. Only the clamp to at least 1 touches scaleFactor, and the interval is
    /// computed without it.
    /// </summary>
    void CalcNextVoiceTimeout(float scaleFactor, bool bFirst)
	{		
        if (scaleFactor < 1.0f)
        {
            scaleFactor = 1.0f;
        }
        System.Random rnd = new System.Random();
        _lastVoiceCall = Time.time;
        _nextVoiceTimeout = minVoiceTimeoutMS + rnd.Next( maxVoiceTimeoutMS - minVoiceTimeoutMS );
        if( _nextVoiceTimeout < minNoScaleTimeoutMS )
        {
            _nextVoiceTimeout = minNoScaleTimeoutMS;
        }
        if (bFirst)
        {
            _nextVoiceTimeout /= 3;
        }
	}

    /// <summary>
    /// Clears every group, which stops the voice chatter until AddVoiceGroup is called again.
    /// </summary>
    public void RemoveVoiceGroups() 
    {
        _voiceGroups.Clear();
    }
    /// <summary>
    /// Null or empty names are ignored. Adding to an empty list schedules a first, shortened
    /// interval so the first voice line comes sooner.
    /// </summary>
    public void AddVoiceGroup(string gr) 
    {
		if(!string.IsNullOrEmpty(gr)) 
		{
			if(_voiceGroups.Count == 0) 
			{
				// first time
                CalcNextVoiceTimeout(1f, true);
			}
			_voiceGroups.Add(gr);
		}			
	}
	/// <summary>
	/// Removes one occurrence only, so a group added twice stays registered once.
	/// </summary>
	public void RemoveVoiceGroup(string gr) 
	{
		if(null != gr && gr.Length > 0) 
		{
			_voiceGroups.Remove(gr);
		}	
	}

	#region Managment
	/// <summary>
	/// Persists the flag as a "True"/"False" string, matching the format that Start parses with
	/// bool.TryParse.
	/// </summary>
	public bool MusicMute {
		get {
			return _musicMute;
		}
		set {
			_musicMute = value;
			PlayerPrefs.SetString("musicMute", _musicMute.ToString());

			UpdateVolume(AudioType.MUSIC);
		}
	}

	/// <summary>
	/// The sound mute covers both SOUND and AMBIENT sources, because ambient volume is derived from
	/// the sound volume.
	/// </summary>
	public bool SoundMute {
		get {
			return _soundMute;
		}
		set {
			_soundMute = value;
			if(_soundMute)
				NGUITools.soundVolume = 0;
			else
				NGUITools.soundVolume = _soundVolume;
			PlayerPrefs.SetString("soundMute", _soundMute.ToString());
			UpdateVolume(AudioType.SOUND);
			UpdateVolume(AudioType.AMBIENT);
		}
	}

	public bool VoiceMute {
		get {
			return _voiceMute;
		}
		set {
			_voiceMute = value;
			if(_voiceMute)
				NGUITools.voiceVolume = 0;
			else
				NGUITools.voiceVolume = _voiceVolume;
			PlayerPrefs.SetString("voiceMute", _voiceMute.ToString());
			UpdateVolume(AudioType.VOICE);
		}
	}

	/// <summary>
	/// Touches only busy pool objects of the given type. MUSIC and AMBIENT volumes include the
	/// current theme multipliers, so with a music volume of 0.5 and a multiplier of 0.8 the music
	/// source gets 0.4.
	/// </summary>
	public void UpdateVolume(AudioType audioType) {
		foreach(var soundObject in _soundGOPool.BusyObjects) {
			if(soundObject != null && soundObject.Source != null && soundObject.AudioTypeValue == audioType) {
				switch(audioType) {
				case AudioType.MUSIC:
					soundObject.Source.volume = CurrentMusicVolume * heshRelativeVolumeMusic;
					break;
				case AudioType.SOUND:
					soundObject.Source.volume = CurrentSoundVolume;
					break;			
				case AudioType.AMBIENT:
					soundObject.Source.volume = CurrentSoundVolume * heshRelativeVolumeAmbient;
					break;
				case AudioType.VOICE:
					soundObject.Source.volume = CurrentVoiceVolume;
					break;
				}
			}
		}
	}
	#endregion

	/// <summary>
	/// Walks a copy of the busy list so that releases during the loop do not change the collection
	/// being iterated. Music and ambient fade down and are released when Fade finishes, while sound
	/// effects and voices are released at once.
	/// </summary>
	public void EndAudio(bool musicEnd, bool ambientEnd, bool soundEnd, bool voiceEnd) {
		var busyObjects = _soundGOPool.BusyObjects.ToArray();
		for(int i = 0; i < busyObjects.Count(); i++) {
			var soundObject = busyObjects[i];
			
			if(soundObject != null && soundObject.Source != null) {
				
				if(soundObject.AudioTypeValue == AudioType.MUSIC && musicEnd != false) {
					StartCoroutine(Fade(soundObject, 0, false));
				}
				else if(soundObject.AudioTypeValue == AudioType.AMBIENT && ambientEnd != false) {
					StartCoroutine(Fade(soundObject, 0, false));
				}
				else if(soundObject.AudioTypeValue == AudioType.SOUND && soundEnd != false) {
					soundObject.Release(false);
				}
				else if(soundObject.AudioTypeValue == AudioType.VOICE) {
					if(voiceEnd) {
						soundObject.Release(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Ends current music and ambient, then caches the clips of the level matching specialKey. If
	/// the level has no entry for the current mode, the Normal-mode entry is used. StartMusic with
	/// GAME_MUSIC plays these cached clips.
	/// </summary>
	public void WarmUpMusic(MusicList identity, string specialKey) {
		switch(identity) {
		case MusicList.GAME_MUSIC: {
			EndAudio(true, true, false, false);
			foreach(GameMusicLib lib in gameThemeList) {
				if(lib.levelKey == specialKey) {
					LevelSL CurrentLevel = ResourceManager.Instance.Levels.GetLevelWithKey(specialKey, LevelManager.Instance.CurrentLevel.Mode);
					if(CurrentLevel == null)
						CurrentLevel = ResourceManager.Instance.Levels.GetLevelWithKey(specialKey, GameModes.Normal);

					_cachedMusicClip = Library.Instance.GetAudioClipByName(CurrentLevel.musicName);
					_cachedAmbientClip = Library.Instance.GetAudioClipByName(CurrentLevel.ambientName);

					break;
				}
			}
		}
		break;
		}
	}
	
	/// <summary>
	/// Each branch plays the theme whose gameThemeList entry matches its key and starts the sources
	/// at volume 0, then either fades them up or sets the target volume directly. If no entry
	/// matches, only the EndAudio call at the top of the branch takes effect.
	/// </summary>
	public void StartMusic(MusicList identity, string specialKey, bool fade) {
		switch(identity) {
		case MusicList.GAME_MUSIC: {
			EndAudio(true, true, false, false);
			foreach(GameMusicLib lib in gameThemeList) {
				if(lib.levelKey == specialKey) {
					// Game music plays only if WarmUpMusic has cached both clips, and both the
					// music and ambient sources loop.
					if(null != _cachedMusicClip && null != _cachedAmbientClip) {
						heshRelativeVolumeMusic = lib.relativeVolumeMusic;
						heshRelativeVolumeAmbient = lib.relativeVolumeAmbient;
				
						BaseSoundMediator bgSO = Play(_cachedMusicClip, mainCam.transform, 0f, 1, true);
						bgSO.AudioTypeValue = AudioType.MUSIC;
						if(fade) {
							StartCoroutine(Fade(bgSO, CurrentMusicVolume * heshRelativeVolumeMusic, true));
						}
						else {
							bgSO.Source.volume = CurrentMusicVolume * heshRelativeVolumeMusic;
						}
					
						BaseSoundMediator ambientSO = Play(_cachedAmbientClip, mainCam.transform, 0f, 1, true);
						ambientSO.AudioTypeValue = AudioType.AMBIENT;
						if(fade) {
							StartCoroutine(Fade(ambientSO, CurrentSoundVolume * heshRelativeVolumeAmbient, true));
						}
						else {
							ambientSO.Source.volume = CurrentSoundVolume * heshRelativeVolumeAmbient;
						}
						break;
					}
				}
			}
		}
		break;
		
		// Ambient is always replaced here. Menu music keeps playing if "Music_menu" is already on
		// a busy MUSIC source, so moving between the main menu and level select does not restart
		// it.
		case MusicList.MENU_MUSIC: {
			EndAudio(false, true, false, false);
			foreach(GameMusicLib lib in gameThemeList) {
				if(lib.levelKey == "Main_menu") {
					heshRelativeVolumeMusic = lib.relativeVolumeMusic;
					heshRelativeVolumeAmbient = lib.relativeVolumeAmbient;

					bool isExisted = false;
					foreach(var soundObject in _soundGOPool.BusyObjects) {
						if(soundObject != null && soundObject.Source != null && soundObject.AudioTypeValue == AudioType.MUSIC && soundObject.Source.clip != null && soundObject.Source.clip.name == "Music_menu") {
							isExisted = true;
							break;
						}
					}
					if(!isExisted) {
						EndAudio(true, false, false, false);
					
						AudioClip clipMusic = Library.Instance.GetAudioClipByName("Music_menu");
						// Menu music is started without looping, unlike the game and credits
						// music.
						BaseSoundMediator bgSO = Play(clipMusic, mainCam.transform, 0f, 1, false);
						bgSO.AudioTypeValue = AudioType.MUSIC;
						if(fade) {
							StartCoroutine(Fade(bgSO, CurrentMusicVolume * heshRelativeVolumeMusic, true));
						}
						else {
							bgSO.Source.volume = CurrentMusicVolume * heshRelativeVolumeMusic;
						}
					}
					AudioClip clipAmbient = Library.Instance.GetAudioClipByName("Ambient_menu");
					BaseSoundMediator ambientSO = Play(clipAmbient, mainCam.transform, 0f, 1, true);
					ambientSO.AudioTypeValue = AudioType.AMBIENT;
					if(fade) {
						StartCoroutine(Fade(ambientSO, CurrentSoundVolume * heshRelativeVolumeAmbient, true));
					}
					else {
						ambientSO.Source.volume = CurrentSoundVolume * heshRelativeVolumeAmbient;
					}
					break;
				}
			}
		}
		break;
		// Credits always fade in, whatever the fade argument is.
		case MusicList.CREDITS_MUSIC: {
			EndAudio(true, true, false, false);
			foreach(GameMusicLib lib in gameThemeList) {
				if(lib.levelKey == "Credits_menu") {
					heshRelativeVolumeMusic = lib.relativeVolumeMusic;
					heshRelativeVolumeAmbient = lib.relativeVolumeAmbient;

					AudioClip clipMusic = Library.Instance.GetAudioClipByName("Music_credits");
					BaseSoundMediator bgSO = Play(clipMusic, mainCam.transform, 0f, 1, true);
					bgSO.AudioTypeValue = AudioType.MUSIC;
					StartCoroutine(Fade(bgSO, CurrentMusicVolume * heshRelativeVolumeMusic, true));
					
					AudioClip clipAmbient = Library.Instance.GetAudioClipByName("Ambient_menu");
					BaseSoundMediator ambientSO = Play(clipAmbient, mainCam.transform, 0f, 1, true);
					ambientSO.AudioTypeValue = AudioType.AMBIENT;
					StartCoroutine(Fade(ambientSO, CurrentSoundVolume * heshRelativeVolumeAmbient, true));
					break;
				}
			}
		}
		break;
		// Shares the "Music_menu" check with the main menu branch but uses the "Ambient_map"
		// ambient clip.
		case MusicList.LEVEL_SELECT_MUSIC: {
			EndAudio(false, true, false, false);
			foreach(GameMusicLib lib in gameThemeList) {
				if(lib.levelKey == "LevelSelect_menu") {
					heshRelativeVolumeMusic = lib.relativeVolumeMusic;
					heshRelativeVolumeAmbient = lib.relativeVolumeAmbient;

					bool isExisted = false;
					foreach(var soundObject in _soundGOPool.BusyObjects) {
						if(soundObject != null && soundObject.Source != null && soundObject.AudioTypeValue == AudioType.MUSIC && soundObject.Source.clip != null && soundObject.Source.clip.name == "Music_menu") {
							isExisted = true;
							break;
						}
					}
					if(!isExisted) {
						EndAudio(true, false, false, false);
						AudioClip clipMusic = Library.Instance.GetAudioClipByName("Music_menu");
						BaseSoundMediator bgSO = Play(clipMusic, mainCam.transform, 0f, 1, false);
						bgSO.AudioTypeValue = AudioType.MUSIC;
						if(fade) {
							StartCoroutine(Fade(bgSO, CurrentMusicVolume * heshRelativeVolumeMusic, true));
						}
						else {
							bgSO.Source.volume = CurrentMusicVolume * heshRelativeVolumeMusic;
						}
					}
					AudioClip clipAmbient = Library.Instance.GetAudioClipByName("Ambient_map");
					BaseSoundMediator ambientSO = Play(clipAmbient, mainCam.transform, 0f, 1, true);
					ambientSO.AudioTypeValue = AudioType.AMBIENT;
					if(fade) {
						StartCoroutine(Fade(ambientSO, CurrentSoundVolume * heshRelativeVolumeAmbient, true));
					}
					else {
						ambientSO.Source.volume = CurrentSoundVolume * heshRelativeVolumeAmbient;
					}
					break;
				}
			}
		}
		break;
		}
	}

	/// <summary>
	/// Runs one step per frame. The up branch snaps to the exact target at the end, and it also
	/// snaps straight down if the volume starts above the target. The down branch releases the
	/// object back to the pool once the volume reaches the target.
	/// </summary>
	IEnumerator Fade(BaseSoundMediator soundObject, float targetVolume, bool up) {
		if(up) {
			while (soundObject.Source.volume < targetVolume) {
				soundObject.Source.volume += FADE_SPEED;
				yield return null;
			}
			soundObject.Source.volume = targetVolume;
		}
		else {
			while (soundObject.Source.volume > targetVolume) {
				soundObject.Source.volume -= FADE_SPEED;
				yield return null;
			}
			soundObject.Release(false);
		}
	}
							   
	#region Managment
	public float MusicVolume {
		set {
			_musicVolume = value;

			PlayerPrefs.SetFloat("musicVolume", _musicVolume);
			UpdateVolume(AudioType.MUSIC);
		}
		get {
			return _musicVolume;
		}
	}

	/// <summary>
	/// The effective volume is 0 while muted, and the stored volume is kept so unmuting restores
	/// it.
	/// </summary>
	public float CurrentMusicVolume { get { return _musicMute ? 0f : _musicVolume; } }

	/// <summary>
	/// NGUI's sound volume changes only when not muted, so a muted UI stays silent while the stored
	/// level still updates.
	/// </summary>
	public float SoundVolume {
		set {
			_soundVolume = value;
			if(!_soundMute)
				NGUITools.soundVolume = value;
		
			PlayerPrefs.SetFloat("soundVolume", _soundVolume);

			UpdateVolume(AudioType.SOUND);
			UpdateVolume(AudioType.AMBIENT);
		}
		get {
			return _soundVolume;
		}
	}

	public float VoiceVolume {
		set {
			_voiceVolume = value;
			if(!_voiceMute)
				NGUITools.voiceVolume = value;
			
			PlayerPrefs.SetFloat("voiceVolume", _voiceVolume);
			
			UpdateVolume(AudioType.VOICE);
		}
		get {
			return _voiceVolume;
		}
	}

	public float CurrentSoundVolume { get { return _soundMute ? 0f : _soundVolume; } }
	public float CurrentVoiceVolume { get { return _voiceMute ? 0f : _voiceVolume; } }
	#endregion

	#region Audio & play logic
	/// <summary>
	/// Dead sounds are released first, so resuming does not restart finished clips. Each type is
	/// paused if it is playing and the flag is set, or resumed if it is not playing and the flag is
	/// cleared. Resuming a SOUND source also clears isPausedStart.
	/// </summary>
	public void PauseAudio(bool musicPause, bool ambientPause, bool soundPause, bool voicePause) {
		_pauseSound = soundPause;
		CheckSoundForDelete();
		foreach(var soundObject in _soundGOPool.BusyObjects) {
			if(soundObject != null && soundObject.Source != null) {
				if(soundObject.AudioTypeValue == AudioType.MUSIC) {
					if(musicPause && soundObject.Source.isPlaying)
						soundObject.Source.Pause();
					else if(!musicPause && !soundObject.Source.isPlaying)
						soundObject.Source.Play();
				}
				if(soundObject.AudioTypeValue == AudioType.AMBIENT) {
					if(ambientPause && soundObject.Source.isPlaying)
						soundObject.Source.Pause();
					else if(!ambientPause && !soundObject.Source.isPlaying)
						soundObject.Source.Play();
				}
				if(soundObject.AudioTypeValue == AudioType.SOUND) {
					if(soundPause && soundObject.Source.isPlaying)
						soundObject.Source.Pause();
					else if(!soundPause && !soundObject.Source.isPlaying) {
						soundObject.Source.Play();
						soundObject.isPausedStart = false;
					}
				}
				if(soundObject.AudioTypeValue == AudioType.VOICE) {
					if(voicePause && soundObject.Source.isPlaying)
						soundObject.Source.Pause();
					else if(!voicePause && !soundObject.Source.isPlaying)
						soundObject.Source.Play();
				}
			}
		}
	}

	/// <summary>
	/// A source that is stopped at time 0 counts as finished and is released. A source paused
	/// mid-clip keeps a non-zero time, and one paused before it advanced is protected by
	/// isPausedStart.
	/// </summary>
	public void CheckSoundForDelete() {
		var busyObjects = _soundGOPool.BusyObjects.ToArray();
		for(int i = 0; i < busyObjects.Count(); i++) {
			var soundObject = busyObjects[i];
			if(soundObject != null && soundObject.Source != null && soundObject.Source.time == 0f && !soundObject.isPausedStart && !soundObject.Source.isPlaying) {
				soundObject.Release(false);
			}
		}
	}

	public void RemoveAllSounds() {
		var busyObjects = _soundGOPool.BusyObjects.ToArray();
		for(int i = 0; i < busyObjects.Count(); i++) {
			var soundObject = busyObjects[i];
			if(soundObject != null && soundObject.Source != null && soundObject.AudioTypeValue == AudioType.SOUND) {
				soundObject.Release(false);
			}
		}
	}

	public AudioClip GetAudioClipByName(string soundLib) {
		AudioClip clip = Library.Instance.GetSFXByName(soundLib);
		return clip;
	}

	/// <summary>
	/// Searches the current language's idle lines, then its combat lines, and returns the first
	/// entry with that name and a non-null source. Returns null if no localized library exists.
	/// </summary>
	public LibrarySound GetLibrarySoundByName(string soundLib) {
		LocalLibrarySounds sl = Library.Instance.SoundsByLocal(Localization.instance.currentLanguage);
		if (sl != null)
		{
			//Search for source in voicesNTowerIdle
			for ( int i = 0; i < sl.voiceNTowerIdle.Length; i++) {
					LibrarySound la = sl.voiceNTowerIdle[i];
					if(la.source != null && la.name == soundLib) {
						return la;
					}
			}
			//Search for source in voicesNTowerCombat
			for ( int i = 0; i < sl.voiceNTowerCombat.Length; i++) {
				LibrarySound la = sl.voiceNTowerCombat[i];
				if(la.source != null && la.name == soundLib) {
					return la;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// With no emitter, the sound plays from the camera transform. The timeScale flag feeds
	/// Time.timeScale into the pitch, so effects slow down with the game, and a timeScale of 0
	/// falls back to 1.
	/// </summary>
	public void PlayEvent(GameEntitySFXSL soundSL, Transform emitter) {
		if(null == emitter) {
			emitter = camTransform;
		}

		
		AudioClip clip = Library.Instance.GetSFXByName(soundSL.source);
		if(null != clip) {
			float timeScale = 1f;
			if(soundSL.timeScale) {
				// fix negative timeScale (audioClip.time)
				timeScale = Time.timeScale > 0 ? Time.timeScale : 1f; 
			}
			// check the count of a certain sound
			CheckSoundForDelete();
			int currentSoundObjects = 0;
			foreach(var soundObject in _soundGOPool.BusyObjects) {
				if(soundObject != null && soundObject.Source != null && soundObject.Source.clip != null
					&& soundObject.AudioTypeValue == AudioType.SOUND && soundObject.Source.clip.name == clip.name) {
					currentSoundObjects++;
				}
			}
			
			// A sessionLimit of 0 or less means no limit. With a limit of 3 and three busy SOUND
			// objects already playing this clip, the request is dropped.
			if(currentSoundObjects >= soundSL.sessionLimit && soundSL.sessionLimit > 0) {
				return;
			}

			BaseSoundMediator sourceObject = Play(clip,
				emitter, CurrentSoundVolume * soundSL.relativeVolume, timeScale, false);

				sourceObject.isPausable = soundSL.pausable;
				sourceObject.AudioTypeValue = AudioType.SOUND;
				// Pausable effects requested while sounds are paused still take a pool object but
				// start paused. isPausedStart keeps CheckSoundForDelete from treating them as
				// finished.
				if(this._pauseSound && soundSL.pausable) {
				sourceObject.isPausedStart = true;
				sourceObject.Source.Pause();
			}
		}
	}
	
	/// <summary>
	/// Stops only the first busy object of any type whose clip name equals the event's source name.
	/// </summary>
	public void StopEvent(GameEntitySFXSL soundSL) {
		var busyObjects = _soundGOPool.BusyObjects.ToArray();
		for(int i = 0; i < busyObjects.Count(); i++) {
			var soundObject = busyObjects[i];
			if(soundObject != null && soundObject.Source != null && soundObject.Source.clip != null && soundObject.Source.clip.name == soundSL.source) {
				soundObject.Release(false);
				break;
			}
		}
	}
	
	public BaseSoundMediator Play(AudioClip clip, Transform emitter) {
		return Play(clip, emitter, CurrentSoundVolume, 1, false);
	}
	public BaseSoundMediator Play(AudioClip clip, Transform emitter, float volume) {
		return Play(clip, emitter, volume, 1, false);
	}
	/// <summary>
	/// Parents the pooled object to the emitter so the sound follows it. Doppler is off and rolloff
	/// is linear from 0 to 3000. Returns null when the pool gives no free object.
	/// </summary>
	public BaseSoundMediator Play(AudioClip clip, Transform emitter, float volume, float pitch, bool loop) {
		if(null == emitter) {
			emitter = camTransform;
		}
		BaseSoundMediator soundObject = _soundGOPool.GetFreeObject(_soundGOPool.Size);
		if(null != soundObject) {
			soundObject.Activate();
			GameObjectInfo info = soundObject.info;
			info.transform.position = emitter.position;
			info.transform.parent = emitter;
			soundObject.Source.clip = clip;
			soundObject.Source.volume = volume;
			soundObject.Source.pitch = pitch;
			soundObject.Source.loop = loop;
			soundObject.Source.dopplerLevel = 0f;
			soundObject.Source.rolloffMode = AudioRolloffMode.Linear;
			soundObject.Source.maxDistance = 3000;
			soundObject.Source.minDistance = 0;
			soundObject.Source.playOnAwake = true;
			soundObject.Source.Play();
			return soundObject;
		}
		return null;
	}
	public BaseSoundMediator Play(AudioClip clip, Vector3 point) {
		return Play(clip, point, CurrentSoundVolume, 1);
	}
	public BaseSoundMediator Play(AudioClip clip, Vector3 point, float volume) {
		return Play(clip, point, volume, 1);
	}
	/// <summary>
	/// Places the sound at a fixed point with no parent and uses a linear rolloff between 1000 and
	/// 2500. The loop flag is not set here.
	/// </summary>
	public BaseSoundMediator Play(AudioClip clip, Vector3 point, float volume, float pitch) {
		BaseSoundMediator soundObject = _soundGOPool.GetFreeObject(_soundGOPool.Size);
		if(null != soundObject) {
			soundObject.Activate();
			GameObjectInfo info = soundObject.info;
			info.transform.position = point;
			soundObject.Source.clip = clip;
			soundObject.Source.volume = volume;
			soundObject.Source.pitch = pitch;
			soundObject.Source.dopplerLevel = 0f;
			soundObject.Source.rolloffMode = AudioRolloffMode.Linear;
			soundObject.Source.maxDistance = 2500;
			soundObject.Source.minDistance = 1000;
			soundObject.info.gameObject.SetActive(true);
			soundObject.Source.gameObject.SetActive(true);
			soundObject.Source.playOnAwake = true;
			soundObject.Source.Play();
			return soundObject;
		}
		return null;
	}
	/// <summary>
	/// Releases every pooled object, idle ones included, not just the busy ones.
	/// </summary>
	public void ReleaseAll() {
		var allObjects = _soundGOPool.AllObjects.ToArray();
		for(int i = 0; i < allObjects.Count(); i++) {
			var soundObject = allObjects[i];
			soundObject.Release(false);
		}
	}
	/// <summary>
	/// Clears the static reference so Exists returns false once this component is gone.
	/// </summary>
	void OnDestroy() {
		Instance = null;
	}
	
	/// <summary>
	/// The camera lookup only checks that some camera exists. The sound itself plays from the
	/// camera transform through Play's null-emitter fallback, and the clip length in seconds is
	/// passed to Release.
	/// </summary>
	public void PlayGUISound(string soundName) {
		
		if(cam == null) {
			cam = Camera.main;
			if(cam == null) {
				cam = FindObjectOfType(typeof(Camera)) as Camera;
			}
		}

		if(cam != null) {
			AudioClip asc=GetAudioClipByName(soundName);
			if(asc!=null)
			{
				BaseSoundMediator sound = Play(GetAudioClipByName(soundName), null);
				sound.AudioTypeValue = AudioType.SOUND;
				sound.Release(sound.Source.clip.length);
			}
		}
	}

    /// <summary>
    /// Appends a locale suffix from GetVoiceLocale, so a name "x" with locale "en" loads "x_en".
    /// Voice sources are not pausable.
    /// </summary>
    public BaseSoundMediator Play2DVoice(string soundName, bool fromCache, float delay = 0f)
    {
		if(string.IsNullOrEmpty(soundName))
			return null;
			
		if(null == camTransform) {
			camTransform = Camera.main.transform;
		}
		
		string locale = GetVoiceLocale(Localization.instance.currentLanguage);
		string baseSoundName = soundName;
		soundName = soundName + "_" + locale;

		AudioClip clip = Library.Instance.GetVoiceByName(soundName, fromCache);		
		if(clip) 
		{
			if(delay > 0f) 
			{
				// The delayed path returns null, and the coroutine later appends the locale to
				// the original name.
				StartCoroutine(PlayVoiceCoroutine(baseSoundName, fromCache, delay));
				return null;
			}
			BaseSoundMediator source = Play(clip, camTransform, CurrentVoiceVolume);
			source.AudioTypeValue = AudioType.VOICE;
			source.isPausable = false;
			return source;
		}			
		return null;
	}

	/// <summary>
	/// Returns the requested locale if it appears in the configured soundLocales, otherwise the
	/// first configured one, and null if the list is empty.
	/// </summary>
	public static string GetVoiceLocale(string locale) {
		var locales = GlobalPreferences.Instance.GetValue("soundLocales").ToStringArray();

		if(locales.Contains(locale)) {
			return locale;
		}
		
		return locales.FirstOrDefault();
	}

	/// <summary>
	/// The clip is loaded through the voice lookup with caching, but it plays as a SOUND at the
	/// sound volume. On the delayed path the returned source comes from NGUITools, while the
	/// coroutine later plays the clip again through the pool.
	/// </summary>
	public AudioSource Play2DSound(string soundName, float delay = 0f) {
		
		if(string.IsNullOrEmpty(soundName))
			return null;
		AudioClip clip = Library.Instance.GetVoiceByName(soundName, true);		
		if(clip) {
			if(delay > 0f) {
				AudioSource s=NGUITools.GetAudioSource(clip);
				if(s!=null) 
					StartCoroutine(PlaySoundCoroutine(soundName, delay));
				return s;
			}
			
			if(null == camTransform) {
				camTransform = Camera.main.transform;
			}
			BaseSoundMediator source = Play(clip, camTransform, CurrentSoundVolume);
			source.AudioTypeValue = AudioType.SOUND;
			
			return source.Source;
		}			
		return null;
	}


	/// <summary>
	/// Calls Play2DVoice again without a delay. That call re-resolves the locale when the wait
	/// ends.
	/// </summary>
	IEnumerator PlayVoiceCoroutine(string soundName, bool fromCache, float delay) {
		yield return new WaitForSeconds(delay);
		Play2DVoice(soundName, fromCache);
	}
	
	IEnumerator PlaySoundCoroutine(string soundName, float delay) {
		yield return new WaitForSeconds(delay);
		Play2DSound(soundName); // without delay
	}
	
	
	/// <summary>
	/// StopAllCoroutines also cancels running fades and any delayed voice or sound on this
	/// component, then every busy SOUND object with a clip is released.
	/// </summary>
	public void StopPlay2DSound()
	{
		// Hack - for wave restart
		StopAllCoroutines();
		var busyObjects = _soundGOPool.BusyObjects.ToArray();
		for(int i = 0; i < busyObjects.Count(); i++) {
			var soundObject = busyObjects[i];
			
			if(soundObject != null && soundObject.Source != null && soundObject.Source.clip != null && soundObject.AudioTypeValue == AudioType.SOUND) {
				soundObject.Release(false);
			}
		}
	}
	#endregion

	#region SoundObject creation
	/// <summary>
	/// Instantiates the library's "SoundObject" prefab, names it with the index and deactivates it
	/// until Play activates it. Returns null if instantiation yields nothing.
	/// </summary>
	BaseSoundMediator CreateSoundObject(int i) {
		GameObject soundObject = (GameObject)Instantiate(Library.Instance.GetOthersByName("SoundObject"), Vector3.zero, Quaternion.identity);
		if(null != soundObject) {
			soundObject.name = "SoundObject_" + i;
			BaseSoundMediator baseSoundByMediator = soundObject.GetComponent<BaseSoundMediator>();
			baseSoundByMediator.Deactivate();
			return baseSoundByMediator;
		}
		return null;
	}
	#endregion
}
