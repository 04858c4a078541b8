/*
 * Handles failures of profile transactions for a level: it hooks ProfileManager's transaction
 * events in Start, decides which errors are critical, shows a single error dialog, and can tear
 * down the session and reload the profile. A failed attempt of a transaction other than
 * ServerCheck starts one server check, tracked until it is done. A critical error pauses the game,
 * locks TransactionManager and opens a dialog whose buttons either quit or run the reload
 * coroutine. The reload passes through an empty scene, resets the profile, then fetches it offline
 * or loads it locally, and every path ends in LoadProfile_Done.
 */
namespace com.fenbenix.td.core
{
	using System;
	using System.Collections;

	using UnityEngine;

	using com.fenbenix.td.core;

	// ONLY ONE main-component per level
	public class ErrorManager : BaseMediator
	{
		/// <summary>
		/// Set in Awake and cleared in OnDestroy; Start subscribes through it, so it must already
		/// point at this component by then.
		/// </summary>
		public static ErrorManager Instance{ get; private set;}
		/// <summary>
		/// Read only in Awake, so changing it later neither registers nor removes the log callback.
		/// </summary>
		public bool reportErrors = false;

		// error codes
		//----------------
		public const int LOAD_LOCAL_PROFILE_ERROR = 1488;
		public const int AUTH_TEMPORATY_UNAVAILBALE = 7;
		public const int AUTH_ERROR = 5;
		public const int ERROR_SESSION_EXPIRED = 2;
		public const int ERROR_SESSION = 1;
		public const int ERROR_REQUEST_FORMAT = 3;
		public const int ILLEGAL_ACESS = 4;
		public const int ILLEGAL_ARGUMENT = 6;
		public const int HACK_DETECTED = 8;
		public const int TECH_WORK = 9;
		public const int APPSTORE_INVALID_RECIEPT = 10;
		public const int APPSTORE_SERVER_VALIDATION_FAIL = 12;
		public const int APPSTORE_EXPIRED_RECIEPT = 11;
		/// <summary>
		/// Lower bound of a range: GetMessage treats every id from 100 upward as an external server
		/// error.
		/// </summary>
		public const int APPSTORE_SERVER_ERROR = 100;

		/// <summary>
		/// Keeps dialogs from stacking; set when ShowError opens one and cleared in
		/// Handle_DialogResult.
		/// </summary>
		bool _errorDialog = false;
		/// <summary>
		/// Non-null while a check started by a failed attempt is still running, so further failures
		/// start no second check.
		/// </summary>
		com.fenbenix.td.transaction.ITransaction _checkServerTransaction = null;

		public ErrorManager()
		{
		}

		public override void Awake()
		{
			base.Awake();
			Instance = this;

			if (reportErrors)
			{
				// OnDestroy unregisters whether or not this registration happened.
				Application.RegisterLogCallback(HandleLog);
			}
		}

		private void HandleLog(string logString, string stackTrace, LogType logType)
		{
			if(logType == LogType.Error || logType == LogType.Exception)
			{
				// Errors logged while no ProfileManager exists are dropped.
				if(ProfileManager.Instance != null)
				{
					ProfileManager.Instance.Report(logString, stackTrace, logType);
				}
			}
		}

		public override void Start()
		{
			base.Start();
			// The error handling
			ProfileManager.Instance.TransactionError += Instance.OnTransactionError;
			ProfileManager.Instance.TransactionCreated += Instance.OnTransactionCreated;
		}

		private void OnTransactionCreated(com.fenbenix.td.transaction.ITransaction sender)
		{
			// ServerCheck transactions are skipped, so the check started in
			// Transaction_AttemptFailed cannot restart itself when its own attempt fails.
			if (sender.Action.Type != com.fenbenix.td.transaction.ServerActionTypes.ServerCheck)
			{
				sender.AttemptFailed += Transaction_AttemptFailed;
			}
		}

		private void Transaction_AttemptFailed(com.fenbenix.td.transaction.ITransaction sender)
		{
			if (_checkServerTransaction == null)
			{
				_checkServerTransaction = ProfileManager.Instance.CheckServer(true);
				// Clearing the field on Done lets a later failed attempt start a new check.
				_checkServerTransaction.Done += AttemptFailedCheckServer_Done;
			}
		}

		private void AttemptFailedCheckServer_Done(com.fenbenix.td.transaction.ITransaction sender)
		{
			_checkServerTransaction = null;
		}

		/// <summary>
		/// Returns true only for a TransactionException or a ServerActionException with id 8, the
		/// HACK_DETECTED value; a null error, other ids and other exceptions give false. Tests run
		/// in order, so abort and connection errors return before the TransactionException test.
		/// </summary>
		public static bool HandleError(com.fenbenix.td.transaction.ITransaction transaction)
		{
			// We throw this exception in order to interrupt execution, that's normal
			if (transaction.Error is com.fenbenix.td.transaction.TransactionAbortException)
				return false;

			// Connection error, attempts will be made
			if (transaction.Error is com.fenbenix.td.transaction.ConnectionException)
				return false;

			// Critical error in TransactionManager
			if (transaction.Error is com.fenbenix.td.transaction.TransactionException)
				return true;

			// Critical server error
			com.fenbenix.td.transaction.ServerActionException error = transaction.Error as com.fenbenix.td.transaction.ServerActionException;
			if (error != null )
			{
				if(error.Id == 8)
					return true;
			}

			return false;
		}

		/// <summary>
		/// True when the error is a ServerActionException with id 7 or 5, the two auth codes.
		/// </summary>
		public static bool IsAuthError(com.fenbenix.td.transaction.ITransaction transaction)
		{
			com.fenbenix.td.transaction.ServerActionException error = transaction.Error as com.fenbenix.td.transaction.ServerActionException;
			if (error != null )
			{
				if(error.Id == ErrorManager.AUTH_TEMPORATY_UNAVAILBALE || error.Id == ErrorManager.AUTH_ERROR)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Gives -1 when the error is null or not a ServerActionException.
		/// </summary>
		public static int GetServerActionExceptionId(com.fenbenix.td.transaction.ITransaction transaction)
		{
			com.fenbenix.td.transaction.ServerActionException error = transaction.Error as com.fenbenix.td.transaction.ServerActionException;
			if (error != null )
			{
				return error.Id;
			}
			return -1;
		}

		public void ShowError(com.fenbenix.td.transaction.ITransaction transaction)
		{
			if (transaction.Error == null) return;

			// Managers are stopped on every call, even when a dialog is already open.
			StopManagers();

			// Open dialog only once
			if (!_errorDialog)
			{
				// CanRelogin returns false, so of the three button labels only the middle one,
				// Exit, is set and no reload button is offered.
				bool canRelogin = CanRelogin(transaction);

				_errorDialog = true;
				// Transactions stay locked until StartReload unlocks them after the scene switch.
				TransactionManager.Instance.Lock(true);
                MessageBoxManager.Instance.Show(Localization.instance.Get("#TRANSACTION_ERROR"),
					GetMessage(transaction.Error),
					canRelogin ? Localization.instance.Get("#EXIT") : null,
					canRelogin ? null : Localization.instance.Get("#EXIT"),
					canRelogin ? Localization.instance.Get("#RELOAD_CAPS") : null, 
					Handle_DialogResult, true);
			}
		}

		public void OnTransactionError(com.fenbenix.td.transaction.ITransaction transaction)
		{
			// Only errors that HandleError marks critical reach the dialog.
			if (!HandleError(transaction))
				return;
			ShowError(transaction);
		}

		/// <summary>
		/// Example: a ServerActionException with id 1488 gets the local profile text, id 150 gets
		/// the critical server text with 150 appended, and id 8 falls through to its own Message
		/// used as a key.
		/// </summary>
		public string GetMessage(System.Exception ex)
		{
			// If exception is TransactionManager exception it has a text message already, use it
			if (ex is com.fenbenix.td.transaction.TransactionException)
			{
				return ex.Message;
			}

			// Connection message about connection problems
			if (ex is com.fenbenix.td.transaction.ConnectionException)
			{
				return Localization.instance.Get("#CHECK_CONNECTION1_SA");
			}

			/*
			 * ServerActionException: message by error id.
			 */
			if(ex is com.fenbenix.td.transaction.ServerActionException)
			{
				com.fenbenix.td.transaction.ServerActionException e = ex as com.fenbenix.td.transaction.ServerActionException;

				// Session expired
				if(e.Id == ERROR_SESSION || e.Id == ERROR_SESSION_EXPIRED)
					return Localization.instance.Get("#ERROR_SESSION_EXPIRED");

				// Wrong auth key
				if(e.Id == AUTH_ERROR || e.Id == AUTH_TEMPORATY_UNAVAILBALE)
					return Localization.instance.Get("#AUTH_ERROR");

				// Local profile load error
				if(e.Id == LOAD_LOCAL_PROFILE_ERROR)
					return Localization.instance.Get("#LOAD_LOCAL_PROFILE_ERROR");

				// External server error
				if(e.Id >= APPSTORE_SERVER_ERROR)
					return Localization.instance.Get("#ERROR_CRITICAL_SERVER") + e.Id;
			
				// Any other id uses the exception message as a localization key.
				return Localization.instance.Get(e.Message);
			}

			/*
			 * Generic client message for all other exceptions
			 */
			return Localization.instance.Get("#ERROR_CRITICAL_CLIENT") + "\n" + Localization.instance.Get(ex.ToString());
		}

		bool CanRelogin(com.fenbenix.td.transaction.ITransaction tr)
		{
			bool res = false;

			return res;
		}

		/// <summary>
		/// Left or center quits the level; right reloads from the server, with false meaning no
		/// local profile. Any other button only clears the flag.
		/// </summary>
		void Handle_DialogResult(System.Object sender, ResultEventArgs e)
		{
			_errorDialog = false;

			if(e.ClikedButton == "ButtonLeft" || e.ClikedButton == "ButtonCenter")
			{
				LevelManager.Instance.Quit();
			}
			else
			if(e.ClikedButton == "ButtonRight")
			{
				StartCoroutine(StartReload(false));
			}
		}

		private void OnDestroy()
		{
			Application.RegisterLogCallback(null);

			if (ProfileManager.Instance != null)
			{
				// Start subscribed through Instance, so these removals need Instance still set,
				// which holds until the next line.
				ProfileManager.Instance.TransactionError -= Instance.OnTransactionError;
				ProfileManager.Instance.TransactionCreated -= Instance.OnTransactionCreated;
			}
			Instance = null;
		}

		/// <summary>
		/// Each manager is null-checked so this works in scenes without it; only a game in Play is
		/// paused.
		/// </summary>
		void StopManagers()
		{
			if (SyncManager.Instance != null)
			{
				SyncManager.Instance.enabled = false;
			}
			if (TutorialManager.Instance != null)
			{
				TutorialManager.Instance.Skip();
			}
			if (GameManager.Exists && GameManager.Instance.currentGameState == GameStates.Play)
			{
				GameManager.Instance.SetState(GameStates.Pause);
			}
		}

		/// <summary>
		/// localProfile picks LoadProfile over OfflineGetProfile once the scene is cleared.
		/// </summary>
		public void Reload(bool localProfile = false)
		{
			StopManagers();
			StartCoroutine(StartReload(localProfile));
		}

		IEnumerator StartReload(bool localProfile)
		{
			if (MessageBoxManager.Instance != null)
			{
				MessageBoxManager.Instance.Clear();
			}

			if(GameManager.Exists)
			{
				GameManager.Instance.SessionState = null;
				// Play state is reset first, then the game is moved to Stop and then to Exit.
				GameManager.Instance.SetPlayState(GamePlayStates.None, System.EventArgs.Empty, false);
				GameManager.Instance.SetState(GameStates.Stop, System.EventArgs.Empty);
				GameManager.Instance.SetState(GameStates.Exit, System.EventArgs.Empty);
			}

			if (LevelManager.Instance != null)
			{
				LevelManager.Instance.ClearCurrentState();
				LevelManager.Instance.SavePanelState = "LevelSelectPanel";
			}
			
			TransactionManager.Instance.Lock(true);
			UILoadScreen.Instance.GetReadyToShow(false);
			// Load screen progress runs from 0 to 0.3 for the scene switch; the profile step
			// continues from 0.3.
			yield return new WaitForSeconds(0.5f);
			UILoadScreen.Instance.StartLoadScreen(0, 0.3f, Localization.instance.Get("#LOADING"), 60, true, false);
			
			AsyncOperation asyncLoader = Application.LoadLevelAsync("ClearScene");
			// Polled every half second rather than every frame.
			while (!asyncLoader.isDone)
			{
				yield return new WaitForSeconds(0.5f);
			}
			yield return new WaitForEndOfFrame();

			TransactionManager.Instance.Unlock();
			// Both branches below start from an empty profile.
			ProfileManager.Instance.SetupEmptyProfile();
			com.fenbenix.td.utils.Logger.LogInfo("SetupEmptyProfile");
			if (localProfile)
			{
				UILoadScreen.Instance.StartLoadScreen(0.3f, 0.7f, Localization.instance.Get("#LOADING"), 60, true, false);
				ProfileManager.Instance.LoadProfile().Done += LoadProfile_Done;
			}
			else
			{
				UILoadScreen.Instance.StartLoadScreen(0.3f, 1, Localization.instance.Get("#DOWNLOADING"), 60, true, false);
				ProfileManager.Instance.OfflineGetProfile().Done += OfflineGetProfile_Done;
			}
		}

		/// <summary>
		/// After a successful server check, chains a relogin whose Relogin_Done loads the profile;
		/// any error stops the chain without a message.
		/// </summary>
		void CheckServer_Done(com.fenbenix.td.transaction.ITransaction sender)
		{
			if (sender.Error != null) return;
			ProfileManager.Instance.Relogin(Localization.instance.currentLanguage).Done += Relogin_Done;
			UILoadScreen.Instance.StartLoadScreen(0.5f, 0.7f, Localization.instance.Get("#AUTHORIZING"), 60, true, false);
		}

		void Relogin_Done(com.fenbenix.td.transaction.ITransaction sender)
		{
			if (sender.Error != null) return;
			ProfileManager.Instance.SetupEmptyProfile();
			com.fenbenix.td.utils.Logger.LogInfo("SetupEmptyProfile");
			UILoadScreen.Instance.StartLoadScreen(0.7f, 1f, Localization.instance.Get("#AUTHORIZING"), 60, true, false);
			ProfileManager.Instance.LoadProfile().Done += LoadProfile_Done;
		}
		
		/// <summary>
		/// Final step of every reload path: resets sync flags, rebinds achievements, then starts
		/// Level01 in Normal mode on a first play or goes back to the menu. An error ends it
		/// silently.
		/// </summary>
		void LoadProfile_Done(com.fenbenix.td.transaction.ITransaction sender)
		{
			if(sender.Error != null) return;

			if(com.fenbenix.td.social.SocialPlatformsController.Exists)
			{
				com.fenbenix.td.social.SocialPlatformsController.Instance.ClearFriends();
			}
			
			if(SyncManager.Instance != null)
			{
				SyncManager.Instance.UsyncConflict = false;
				SyncManager.Instance.TokenChanged = false;
				SyncManager.Instance.enabled = true;
				SyncManager.SendFacebookFriends = false;
				SyncManager.Instance.Relogin();
			}
			
			if(AchieveHintsManager.Instance != null)
			{
				AchieveHintsManager.Instance.BindToProfileAchieves();
			}

			if(ProfileManager.Instance.Profile.CheckFlag(com.fenbenix.td.model.FlagProperties.FirstPlay))
			{
				LevelManager.Instance.LoadLevel(ProfileManager.Instance.Profile.GetLevelStatistic("Level01", GameModes.Normal));
			}
			else
			{
				LevelManager.Instance.BackToMenu();
			}
		}
		
		/// <summary>
		/// On failure the load screen collider is disabled so the dialog can take input; OK then
		/// falls back to the local profile.
		/// </summary>
		void OfflineGetProfile_Done(com.fenbenix.td.transaction.ITransaction sender)
		{
			if(sender.Error != null)
			{
				UILoadScreen.Instance.tintSprite.GetComponent<Collider>().enabled = false;
				
                MessageBoxManager.Instance.Show(Localization.instance.Get("#TRANSACTION_ERROR"),
					GetMessage(sender.Error), 
					null,
					Localization.instance.Get("#OK"), 
					null,
					OfflineGetProfile_DialogResult, true);
			}
			else
			{
				LoadProfile_Done(sender);
			}
		}
		
		/// <summary>
		/// Re-enables the collider and loads the local profile, which ends in LoadProfile_Done like
		/// the other paths.
		/// </summary>
		void OfflineGetProfile_DialogResult(System.Object sender, ResultEventArgs e)
		{
			UILoadScreen.Instance.tintSprite.GetComponent<Collider>().enabled = true;

			ProfileManager.Instance.SetupEmptyProfile();
			com.fenbenix.td.utils.Logger.LogInfo("SetupEmptyProfile");
			
			UILoadScreen.Instance.StartLoadScreen(0.3f, 1, Localization.instance.Get("#LOADING"), 60, true, false);
			ProfileManager.Instance.LoadProfile().Done += LoadProfile_Done;
		}
	}
}
