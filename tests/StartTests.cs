using System;
using System.IO;
using Xunit;
using static PlayerProcess;

// Runs the start the way a player does: the built player, a save folder of its own, scripted input or none.
public class StartTests
{
	static void AssertInOrder(string log, params string[] steps)
	{
		PlayerProcess.AssertInOrder(log, steps);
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
}
