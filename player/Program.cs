using System;
using System.Linq;
using UnityEngine;

// The start: does the engine player's part. Registers the scenes, loads scene 0, runs frames and feeds the
// commands read from standard input, one a line:
//   click <name or path>[#n, the n-th of that name]   tap <x> <y>   touch <world object name>   key <KeyCode>   frames <n>   screen   quit
//   joystick <name> (a pad plugged in; none unplugs)   axis <axis name> <value> (held until set again)   pause (the app sent to the background and back)
// At the end of input it runs on until the game quits or the frame limit (first argument, default 3000) is reached.
public static class Program
{
	static string scene = "";
	static int frame;

	public static int Main(string[] args)
	{
		int limit = args.Length > 0 ? int.Parse(args[0]) : 3000;
		Console.SetError(Console.Out);
		EngineHost.Reset();
		SceneTable.RegisterAll();
		EngineHost.LoadFirstScene();
		Step();
		string line;
		bool quit = false;
		while (!quit && !EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
			quit = !Command(line.Trim());
		while (!quit && !EngineHost.QuitRequested && frame < limit)
			Step();
		EngineHost.Quit();
		Console.WriteLine("[player] stopped at frame " + frame + " in " + scene);
		Environment.Exit(0);
		return 0;
	}

	static void Step()
	{
		EngineHost.Step();
		frame++;
		if (Application.loadedLevelName != scene)
		{
			scene = Application.loadedLevelName;
			Console.WriteLine("[player] scene " + scene + " at frame " + frame);
		}
	}

	static bool Command(string line)
	{
		string[] words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0)
			return true;
		string arg = words.Length > 1 ? words[1].Trim() : "";
		switch (words[0])
		{
			case "quit":
				return false;
			case "frames":
				for (int i = int.Parse(arg); i > 0 && !EngineHost.QuitRequested; i--)
					Step();
				return true;
			case "screen":
				PrintScreen();
				return true;
			case "click":
				string[] nth = arg.Split('#');
				GameObject go = nth.Length > 1 ? UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == nth[0]).ElementAtOrDefault(int.Parse(nth[1]))
					: GameObject.Find(arg) ?? UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == arg);
				Console.WriteLine(go != null && UICamera.Click(go) ? "[player] clicked " + Path(go.transform) : "[player] nothing to click: " + arg);
				break;
			case "tap":
				float[] xy = arg.Split(' ').Select(float.Parse).ToArray();
				GameObject hit = UICamera.Tap(new Vector2(xy[0], xy[1]));
				Console.WriteLine("[player] tapped " + (hit != null ? Path(hit.transform) : "nothing"));
				break;
			case "touch":
				GameObject target = GameObject.Find(arg);
				Vector2 at = target == null ? Vector2.zero : (Vector2)Camera.main.WorldToScreenPoint(target.transform.position);
				Console.WriteLine(target != null ? "[player] touched " + Path(target.transform) + " at " + at : "[player] nothing to touch: " + arg);
				UICamera.Tap(at);
				foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
				{
					EngineHost.SetTouches(new Touch { position = at, phase = phase });
					Step();
				}
				EngineHost.SetTouches();
				break;
			case "key":
				KeyCode key = Enum.Parse<KeyCode>(arg, true);
				EngineHost.SetKey(key, true);
				Step();
				EngineHost.SetKey(key, false);
				break;
			case "joystick":
				EngineHost.SetJoysticks(arg.Length > 0 ? new[] { arg } : new string[0]);
				break;
			case "axis":
				int space = arg.LastIndexOf(' ');
				EngineHost.SetAxis(arg.Substring(0, space), float.Parse(arg.Substring(space + 1)));
				break;
			case "pause":
				EngineHost.Pause(true);
				Step();
				EngineHost.Pause(false);
				break;
			default:
				Console.WriteLine("[player] unknown command: " + line);
				return true;
		}
		Step();
		return true;
	}

	// The active panels, each with the labels' text and the sprites' names of the widgets it draws (a fully transparent one marked clear).
	static void PrintScreen()
	{
		foreach (UIPanel panel in UnityEngine.Object.FindObjectsOfType<UIPanel>())
		{
			Console.WriteLine("panel " + Path(panel.transform));
			foreach (UIWidget w in panel.GetComponentsInChildren<UIWidget>())
			{
				if (!w.enabled || w.GetComponentInParent<UIPanel>() != panel)
					continue;
				if (w is UILabel label)
					Console.WriteLine("  label " + w.name + ": " + label.text);
				else if (w is UISprite sprite)
					Console.WriteLine("  sprite " + w.name + ": " + sprite.spriteName + (w.alpha == 0f ? " (clear)" : ""));
			}
		}
	}

	static string Path(Transform t)
	{
		return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
	}
}
