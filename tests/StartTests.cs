using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// Runs the start the way a player does: the built player, no input, a save folder of its own.
public class StartTests
{
	static string Run(string saveFolder)
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\" 400")
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
		};
		info.Environment["UNITY_PERSISTENT_DATA_PATH"] = saveFolder;
		using (Process player = Process.Start(info))
		{
			player.StandardInput.Close();
			string output = player.StandardOutput.ReadToEnd();
			Assert.True(player.WaitForExit(120000));
			return output;
		}
	}

	static void AssertInOrder(string log, params string[] steps)
	{
		int at = 0;
		foreach (string step in steps)
		{
			int found = log.IndexOf(step, at, StringComparison.Ordinal);
			Assert.True(found >= 0, "missing step after position " + at + ": " + step);
			at = found + step.Length;
		}
		Assert.DoesNotContain("\nException: ", log);
	}

	[Fact]
	public void NewPlayerGoesToLevel01AndTheSavedProfileIsReadBackOnTheNextRun()
	{
		string save = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
		try
		{
			string first = Run(save);
			AssertInOrder(first, "[player] scene StartScene", "Bundle preloader: going to LaunchScene", "[player] scene LaunchScene",
				"Device id = ", "ResourceManager_LoadCompleted", "SetupEmptyProfile", "{\"name\":\"Profile\"", "LoadProfile_Done",
				"LoadLibrary_Done", "[player] scene LibraryScene_english", "LoadInitScene_Done", "[player] scene InitScene",
				"[player] scene ClearScene", "[player] scene HUDScene", "[player] scene Level01");
			Assert.True(File.Exists(Path.Combine(save, "PlayerPrefs.txt")));

			// FirstPlay goes only with a won Level01 (SessionOverActionProcessor), so the player is still new.
			string second = Run(save);
			AssertInOrder(second, "[player] scene LaunchScene", "SetupEmptyProfile", "LoadProfile_Done", "LoadInitScene_Done", "[player] scene Level01");
			Assert.DoesNotContain("{\"name\":\"Profile\"", second);
		}
		finally
		{
			if (Directory.Exists(save))
				Directory.Delete(save, true);
		}
	}
}
