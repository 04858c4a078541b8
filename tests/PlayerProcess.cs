using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The built player run as its own process, as `dotnet run --project player` runs it: a save folder of its own,
// an input script from player/scripts fed to standard input, the log read back.
static class PlayerProcess
{
	public static string Run(string saveFolder, string script = null, int frames = 400)
	{
		return Play(script == null ? new string[0] : File.ReadAllLines(script), saveFolder, frames);
	}

	public static string Play(string[] lines, string saveFolder, int frames)
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\" " + frames)
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
		};
		info.Environment["UNITY_PERSISTENT_DATA_PATH"] = saveFolder;
		using (Process player = Process.Start(info))
		{
			foreach (string line in lines)
				player.StandardInput.WriteLine(line);
			player.StandardInput.Close();
			string output = player.StandardOutput.ReadToEnd();
			Assert.True(player.WaitForExit(120000));
			return output;
		}
	}

	// A copy of a save folder, for a run that leaves the original as it is.
	public static string CopySave(string from, string to)
	{
		Directory.CreateDirectory(to);
		foreach (string file in Directory.GetFiles(from))
			File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
		return to;
	}

	// The server stand-in as its own process, as `dotnet run --project stubs/GameServer` starts it (with these arguments),
	// once it says where it listens.
	public static Process StandIn(string arguments, out string listening)
	{
		Process server = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "GameServer.dll") + "\" " + arguments)
		{
			RedirectStandardOutput = true, UseShellExecute = false,
		});
		listening = server.StandardOutput.ReadLine();
		return server;
	}

	public static string Script(string name, [CallerFilePath] string here = "")
	{
		return Path.Combine(Path.GetDirectoryName(here), "..", "player", "scripts", name);
	}

	public static void AssertInOrder(string log, params string[] steps)
	{
		int at = 0;
		foreach (string step in steps)
		{
			int found = log.IndexOf(step, at, StringComparison.Ordinal);
			Assert.True(found >= 0, "missing step after position " + at + ": " + step);
			at = found + step.Length;
		}
	}
}
