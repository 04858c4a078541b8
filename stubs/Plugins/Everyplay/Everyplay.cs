// Stand-in for the Everyplay video recording SDK: a plain stand-in, recording is not supported, so nothing is recorded or shown.
public static class Everyplay
{
	public delegate void ReadyForRecordingDelegate(bool enabled);

	public delegate void RecordingStartedDelegate();

	public delegate void RecordingStoppedDelegate();

	public delegate void ThumbnailReadyAtFilePathDelegate(string filePath);

	public delegate void UploadDidStartDelegate(int videoId);

	public delegate void UploadDidProgressDelegate(int videoId, float progress);

	public delegate void UploadDidCompleteDelegate(int videoId);

	public static event ReadyForRecordingDelegate ReadyForRecording;

	public static event RecordingStartedDelegate RecordingStarted;

	public static event RecordingStoppedDelegate RecordingStopped;

	public static event ThumbnailReadyAtFilePathDelegate ThumbnailReadyAtFilePath;

	public static event UploadDidStartDelegate UploadDidStart;

	public static event UploadDidProgressDelegate UploadDidProgress;

	public static event UploadDidCompleteDelegate UploadDidComplete;

	public static void Initialize()
	{
		PluginCallbacks.Post(delegate
		{
			if (ReadyForRecording != null)
			{
				ReadyForRecording(false);
			}
		});
	}

	public static bool IsSupported()
	{
		return false;
	}

	public static bool IsRecordingSupported()
	{
		return false;
	}

	/// <summary>
	/// StartRecording and StopRecording do nothing, so RecordingStarted and RecordingStopped are
	/// never raised here; the SDK raises them around each recording.
	/// </summary>
	public static void StartRecording()
	{
	}

	public static void StopRecording()
	{
	}

	public static void SetMetadata(string key, object value)
	{
	}

	public static void PlayLastRecording()
	{
	}
}
