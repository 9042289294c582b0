using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using TMPro;
using TMPro.Examples;
using UnityEngine;

// The start: does Unity's part for the game. It loads the main scene, runs the frame loop and
// feeds it the commands read from standard input, one a line, printing the view after each.
public static class Program
{
	public static int Main(string[] args)
	{
		Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
		if (args.Length == 3 && args[0] == "Benchmark03") return Benchmark(int.Parse(args[1]), int.Parse(args[2]));

		MainScene.Build();
		Run(1f);
		Console.WriteLine(MainScene.View());
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			Console.WriteLine("> " + line);
			float seconds = Command(line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries));
			Run(seconds);
			if (Player.QuitRequested) break;
			Console.WriteLine(MainScene.View());
		}
		// Leaving the game, as Unity does on quit: the game saves here.
		Player.Quit();
		return 0;
	}

	// Frames at the game's frame rate for the given seconds.
	public static void Run(float seconds)
	{
		for (float t = 0; t < seconds - 1e-4f && !Player.QuitRequested; )
		{
			float dt = 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
			Player.Step(dt);
			t += dt;
			// A WWW request finishes on its own thread, as it would while Unity renders.
			if (Player.Waiting) Thread.Sleep(5);
		}
	}

	// Applies one command and says how many seconds of frames follow it.
	public static float Command(string[] words)
	{
		switch (words.Length == 0 ? "" : words[0])
		{
			case "up": case "down": case "left": case "right": Player.HoldKey(words[0]); break;
			case "escape": Player.PressKey(KeyCode.Escape); break;
			case "pause": Player.Pause(true); break;
			case "resume": Player.Pause(false); break;
			case "wait": return float.Parse(words[1]);
			case "swipe":
				Vector2 start = new Vector2(500, 500);
				Player.Touch(start, TouchPhase.Began);
				Run(0.1f);
				Player.Touch(start + new Vector2(float.Parse(words[1]), float.Parse(words[2])), TouchPhase.Ended);
				break;
			case "": break;
			default: Press(words); break;
		}
		return 1f;
	}

	// What a UI button does: calls a public method of a component in the scene.
	static void Press(string[] words)
	{
		string[] parts = words[0].Split('.');
		Type type = typeof(GameController).Assembly.GetType(parts[0]);
		UnityEngine.Object target = type == null ? null : (UnityEngine.Object)typeof(UnityEngine.Object).GetMethod("FindObjectOfType").MakeGenericMethod(type).Invoke(null, null);
		MethodInfo method = target == null ? null : type.GetMethods().FirstOrDefault(m => m.Name == parts[1]);
		if (method == null)
		{
			Console.WriteLine("unknown command: " + string.Join(" ", words));
			return;
		}
		object[] args = method.GetParameters().Select((p, i) => i + 1 < words.Length
			? Convert.ChangeType(words[i + 1], p.ParameterType) : p.HasDefaultValue ? p.DefaultValue : null).ToArray();
		// An error in a button's method is logged and the game goes on, as in Unity.
		try { method.Invoke(target, args); }
		catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
	}

	// The Benchmark03 scene: a camera, a font and the script; prints the labels after one frame.
	static int Benchmark(int spawnType, int count)
	{
		GameObject cam = new GameObject("Main Camera", typeof(Camera));
		cam.tag = "MainCamera";
		GameObject go = new GameObject("Benchmark03");
		go.SetActive(false);
		Benchmark03 bench = go.AddComponent<Benchmark03>();
		bench.SpawnType = spawnType;
		bench.NumberOfNPC = count;
		bench.TheFont = new Font { name = "Arial" };
		Player.Load(go);
		Player.Step(1f / 60);
		foreach (Component c in Player.Components<TMP_Text>().Cast<Component>().Concat(Player.Components<TextMesh>()))
		{
			Console.WriteLine(c is TextMesh tm
				? "TextMesh \"" + tm.text + "\" at " + c.transform.position + " color " + tm.color + " size " + tm.fontSize + " font " + tm.font.name + " anchor " + tm.anchor
				: "TextMeshPro \"" + ((TMP_Text)c).text + "\" at " + c.transform.position + " color " + ((TMP_Text)c).color + " size " + ((TMP_Text)c).fontSize + " " + ((TMP_Text)c).alignment);
		}
		return 0;
	}
}
