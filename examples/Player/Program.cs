// The part of Unity that this game needs as its host: it builds the scene's one object, sends the scripts'
// messages each frame and feeds the keyboard and mouse from standard input (one input a line, see Press). The renderer
// is a stand-in, so it shows the screen as the text that the last frame's labels drew.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public static class Player
{
	public const float Step = 1f / 60f;
	public const int FramesPerKey = 40; // a move's animation ends well within this
	public const int DragFrames = 10;
	public static GameObject Scene;

	public static int Main(params string[] args)
	{
		Start(args);
		var lines = new BlockingCollection<string>();
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l.Trim()); lines.CompleteAdding(); }) { IsBackground = true }.Start();
		string shown = "";
		while (!Application.quitRequested)
		{
			if (lines.TryTake(out string line, (int)(Step * 1000))) { Press(line); shown = Show(shown); }
			else if (lines.IsCompleted) break;
			else Frame();
		}
		Scene.SendMessage("OnApplicationQuit");
		return 0;
	}

	// Unity loads the scene: one GameObject with World, Draw, FMODSquare and PlayerInput, a child Camera, Draw's art.
	// With "android", as Unity's player on an Android phone held upright.
	public static void Start(params string[] args)
	{
		if (args.Contains("android"))
		{
			Application.platform = RuntimePlatform.Android;
			Screen.width = 1080;
			Screen.height = 1920;
		}
		Scene = new GameObject("World");
		new GameObject("Camera").AddComponent<Camera>().gameObject.SetParent(Scene);
		Scene.AddComponent<World>();
		PlaceholderArt(Scene.AddComponent<Draw>());
		Scene.AddComponent<FMODSquare>();
		Scene.AddComponent<PlayerInput>().actions = InputActionAsset.FromJson(
			File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Controls.inputactions")));
		Scene.SendMessage("Awake");
	}

	// The scene isn't here: every serialized art field of Draw gets a blank placeholder, arrays as long as the code indexes them.
	static void PlaceholderArt(Draw draw)
	{
		int tiles = Autotile.quads.Length;
		int corners = Autotile.CornerPieceCount;
		int gallery = Gallery.images.Max(i => i.index) + 1;
		foreach (FieldInfo f in typeof(Draw).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			Type t = f.FieldType;
			if (t == typeof(Texture)) f.SetValue(draw, new Texture2D(1, 1));
			else if (t == typeof(Material)) f.SetValue(draw, new Material());
			else if (t == typeof(Font)) f.SetValue(draw, new Font());
			else if (t == typeof(Texture[]))
			{
				int n = f.Name.StartsWith("WallTiles") ? tiles : f.Name.StartsWith("WallBig") ? corners : gallery;
				f.SetValue(draw, Enumerable.Range(0, n).Select(_ => (Texture)new Texture2D(1, 1)).ToArray());
			}
			else if (t.IsArray) f.SetValue(draw, Array.CreateInstance(t.GetElementType(), 0));
		}
	}

	// The screen's text on one line, printed when it isn't what was printed last.
	static string Show(string shown)
	{
		string text = string.Join(" | ", Graphics.calls.Where(c => !string.IsNullOrWhiteSpace(c.text)).Select(c => c.text.Trim().Replace('\n', ' ')));
		if (text != shown) Console.WriteLine(text);
		return text;
	}

	// One frame, as Unity runs it, with these keys and mouse buttons held.
	public static void Frame(params string[] held)
	{
		Graphics.calls.Clear();
		Time.Advance(Step);
		foreach (KeyControl k in Keyboard.current.allKeys) k.SetPressed(held.Contains(k.name));
		foreach (ButtonControl b in new[] { Mouse.current.leftButton, Mouse.current.rightButton }) b.SetPressed(held.Contains(b.name));
		Scene.SendMessage("Update");
		MonoBehaviour.StepCoroutines();
		Scene.SendMessage("LateUpdate");
		Event.current = new Event { type = EventType.Repaint };
		Scene.SendMessage("OnGUI");
	}

	// One input line: keys or mouse buttons held together ("leftShift+equals") for one frame or a number of them
	// ("digit9 120"), "mouse X Y" moves the mouse (the Input System's pixels), "drag X Y" presses the left button where
	// the mouse is and holds it while the mouse moves to X Y over DragFrames frames (a swipe), "scroll N" turns the wheel
	// for one frame; then all is released, and frames follow for the animation to finish.
	public static void Press(string line)
	{
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		string[] held = new string[0];
		int frames = 1;
		if (words.Length == 3 && words[0] == "mouse")
		{
			Mouse.current.position.x.SetValue(float.Parse(words[1], CultureInfo.InvariantCulture));
			Mouse.current.position.y.SetValue(float.Parse(words[2], CultureInfo.InvariantCulture));
		}
		else if (words.Length == 3 && words[0] == "drag")
		{
			float x = Mouse.current.position.x.ReadValue(), y = Mouse.current.position.y.ReadValue();
			float toX = float.Parse(words[1], CultureInfo.InvariantCulture), toY = float.Parse(words[2], CultureInfo.InvariantCulture);
			Frame("leftButton"); // pressed where the mouse is
			for (int i = 1; i <= DragFrames && !Application.quitRequested; i++)
			{
				Mouse.current.position.x.SetValue(Mathf.Lerp(x, toX, (float)i / DragFrames));
				Mouse.current.position.y.SetValue(Mathf.Lerp(y, toY, (float)i / DragFrames));
				Frame("leftButton");
			}
			frames = 0;
		}
		else if (words.Length == 2 && words[0] == "scroll")
			Mouse.current.scroll.y.SetValue(float.Parse(words[1], CultureInfo.InvariantCulture));
		else if (words.Length > 0)
		{
			held = words[0].Split('+');
			if (words.Length > 1) frames = int.Parse(words[1]);
		}
		for (int i = 0; i < frames && !Application.quitRequested; i++) Frame(held);
		Mouse.current.scroll.y.SetValue(0);
		for (int i = 0; i < FramesPerKey && !Application.quitRequested; i++) Frame();
	}
}
