/*
 * Wraps the Everyplay recording plugin behind one persistent Unity object reached through static
 * methods. Awake checks the device hardware and keeps the first qualifying instance in s_instance.
 * That instance initializes Everyplay and subscribes handlers that only log plugin events. Other
 * instances, and every instance on an excluded device, destroy their GameObject. The public
 * statics forward to private instance methods only when s_instance exists, so before Awake or on
 * excluded devices they do nothing.
 */
using UnityEngine;
public class EveryplayManager : MonoBehaviour
{
	private static EveryplayManager s_instance = null;

	private bool isInitialized = false;
	private bool isRecording = false;

	/// <summary>
	/// Returns false when the graphics device name contains "tegra" in any letter case, or when
	/// there are fewer than two processors. For example, a single-core device is rejected whatever
	/// its GPU. All three SystemInfo values are logged on every read.
	/// </summary>
	private bool manualSupport {
		get
		{
			string deviceModel = SystemInfo.deviceModel;
			string graphicsDeviceName = SystemInfo.graphicsDeviceName;
			int processorCount = SystemInfo.processorCount;
			
			Log ("Device Model: " + deviceModel);
			Log ("Graphics Device Name: " + graphicsDeviceName);
			Log ("Processor Count: " + processorCount);
			
			if (graphicsDeviceName.ToLower().Contains("tegra") || processorCount < 2)
			{
				return false;
			}
				
			if (deviceModel.ToLower().Contains("nexus 7") && graphicsDeviceName.ToLower().Contains("tegra"))
			{
				return false;
			}
    		return true;
		}
	}

	void Awake ()
	{
		// manualSupport is evaluated first, so on an excluded device even the first instance is
		// destroyed and s_instance stays null.
		if (manualSupport && s_instance == null)
		{
			s_instance = this;
			Everyplay.Initialize();

			Everyplay.ReadyForRecording += this.OnReadyForRecording;
			Everyplay.RecordingStarted += this.OnRecordingStarted;
			Everyplay.RecordingStopped += this.OnRecordingStopped;
			Everyplay.ThumbnailReadyAtFilePath += this.ThumbnailReadyAtFilePath;
			Everyplay.UploadDidStart += this.OnUploadDidStart;
			Everyplay.UploadDidProgress += this.OnUploadDidProgress;
			Everyplay.UploadDidComplete += this.OnUploadDidComplete;

			isInitialized = true;
			// Keeps the kept instance and its event subscriptions alive across scene loads.
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			Destroy (gameObject);
		}
	}

	void Destroy ()
	{
		// Only an instance that completed Awake subscribed, so only it has handlers to remove.
		if (isInitialized)
		{
			Everyplay.ReadyForRecording -= this.OnReadyForRecording;
			Everyplay.RecordingStarted -= this.OnRecordingStarted;
			Everyplay.RecordingStopped -= this.OnRecordingStopped;
			Everyplay.ThumbnailReadyAtFilePath -= this.ThumbnailReadyAtFilePath;
			Everyplay.UploadDidStart -= this.OnUploadDidStart;
			Everyplay.UploadDidProgress -= this.OnUploadDidProgress;
			Everyplay.UploadDidComplete -= this.OnUploadDidComplete;
		}
	}
	
	void OnReadyForRecording (bool flag)
	{
		Log ("OnReadyForRecording: " + flag);

	}
	
	void OnRecordingStarted ()
	{
		Log ("OnRecordingStarted");

	}
	
	void OnRecordingStopped ()
	{
		Log ("OnRecordingStopped");
	
	}
	
	void ThumbnailReadyAtFilePath (string path)
	{
		Log ("ThumbnailReadyAtFilePath: " + path);

	}
	
	void OnUploadDidStart (int videoId)
	{
		Log ("OnUploadDidStart: " + videoId);

	}
	
	void OnUploadDidProgress (int videoId, float progress)
	{
		Log ("OnUploadDidProgress: " + videoId + " - "+ progress);
	}
	
	void OnUploadDidComplete (int videoId)
	{
		Log ("OnUploadDidComplete: " + videoId);
	}

	private bool IsEveryplaySupported ()
	{
		bool isSupported = Everyplay.IsSupported ();
		bool isRecordingSupported = Everyplay.IsRecordingSupported ();
		Log ("Device supported: " + isSupported);
		Log ("Record supported: " + isRecordingSupported);

		// Both device support and recording support must be true.
		return isSupported && isRecordingSupported;
	}

	private void StartEveryplayRecording ()
	{
		Log ("StartRecording");
		Everyplay.StartRecording();
		isRecording = true;
	}

	private void StopEveryplayRecording ()
	{
		Log ("StopRecording");
		Everyplay.StopRecording ();
		isRecording = false;
	}

	private void SetEveryplayMetadata (string key, object val)
	{
		// val must not be null, because ToString is called on it before the value reaches
		// Everyplay.
		Log ("SetEveryplayMetadata: " + key + " - " + val.ToString ());
		Everyplay.SetMetadata (key, val);
	}
	
	private void ShowLastEveryplayRecording ()
	{
		Log ("ShowLastRecording");
		Everyplay.PlayLastRecording ();
	}
	
	private void Log (string message)
	{
		Debug.Log ("Everyplay->" + message);
	}

	public static bool IsSupported ()
	{
		// Returns false without querying Everyplay when no instance was kept.
		return s_instance != null && s_instance.IsEveryplaySupported ();
	}

	public static void StartRecording ()
	{
		if (s_instance != null)
		{
			s_instance.StartEveryplayRecording();
		}
	}
	
	public static void StopRecording ()
	{
		if (s_instance != null)
		{
			s_instance.StopEveryplayRecording();
		}
	}

	public static void ShowLastRecording ()
	{
		if (s_instance != null)
		{
			s_instance.ShowLastEveryplayRecording();
		}
	}
	
	public static void SetMetadata (string key, object val)
	{
		if (s_instance != null)
		{
			s_instance.SetEveryplayMetadata(key, val);
		}
	}
}
