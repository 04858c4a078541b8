using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// Runs the start the way a player does: the built player, a save folder of its own, scripted input or none.
public class StartTests
{
	static string Run(string saveFolder, string script = null, int frames = 400)
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\" " + frames)
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
		};
		info.Environment["UNITY_PERSISTENT_DATA_PATH"] = saveFolder;
		using (Process player = Process.Start(info))
		{
			if (script != null)
				foreach (string line in File.ReadAllLines(script))
					player.StandardInput.WriteLine(line);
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
	public void NewPlayerGoesToLevel01AndAfterTheWinTheNextRunGoesToTheMenu()
	{
		string save = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N"));
		try
		{
			string first = Run(save, Script("level01-win.txt"), 3000);
			AssertInOrder(first, "[player] scene StartScene", "Bundle preloader: going to LaunchScene", "[player] scene LaunchScene",
				"Device id = ", "ResourceManager_LoadCompleted", "SetupEmptyProfile", "{\"name\":\"Profile\"", "LoadProfile_Done",
				"LoadLibrary_Done", "[player] scene LibraryScene_english", "LoadInitScene_Done", "[player] scene InitScene",
				"[player] scene ClearScene", "[player] scene HUDScene", "[player] scene Level01", "GameManager: Win",
				"Type=SessionOver LevelKey=Level01, Mode=Normal, Result=Win] com.fenbenix.td.transaction.SessionActionResult");
			Assert.True(File.Exists(Path.Combine(save, "PlayerPrefs.txt")));

			// The won Level01 (SessionOverActionProcessor) ends FirstPlay, so the saved player goes to the menu.
			string second = Run(save);
			AssertInOrder(second, "[player] scene LaunchScene", "LoadProfile_Done", "LoadInitScene_Done", "[player] scene ClearScene", "[player] scene MenuScene");
			Assert.DoesNotContain("{\"name\":\"Profile\"", second);
			Assert.DoesNotContain("[player] scene Level01", second);
		}
		finally
		{
			if (Directory.Exists(save))
				Directory.Delete(save, true);
		}
	}

	static string Script(string name, [CallerFilePath] string here = "")
	{
		return Path.Combine(Path.GetDirectoryName(here), "..", "player", "scripts", name);
	}
}
