// The part of Unity that this game needs as its host: it builds the scene's one object, sends the scripts'
// messages each frame and feeds the keyboard from standard input (one Input System key name a line).
using System;
using System.Collections.Concurrent;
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
	public static GameObject Scene;

	public static int Main()
	{
		Start();
		var lines = new BlockingCollection<string>();
		new Thread(() => { string l; while ((l = Console.ReadLine()) != null) lines.Add(l.Trim()); lines.CompleteAdding(); }) { IsBackground = true }.Start();
		while (!Application.quitRequested)
		{
			if (lines.TryTake(out string key, (int)(Step * 1000))) Press(key);
			else if (lines.IsCompleted) break;
			else Frame();
		}
		Scene.SendMessage("OnApplicationQuit");
		return 0;
	}

	// Unity loads the scene: one GameObject with World, Draw, FMODSquare and PlayerInput, a child Camera, Draw's art.
	public static void Start()
	{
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

	// One frame, as Unity runs it, with these keys held.
	public static void Frame(params string[] held)
	{
		Graphics.calls.Clear();
		Time.Advance(Step);
		foreach (KeyControl k in Keyboard.current.allKeys) k.SetPressed(held.Contains(k.name));
		Scene.SendMessage("Update");
		MonoBehaviour.StepCoroutines();
		Scene.SendMessage("LateUpdate");
		Event.current = new Event { type = EventType.Repaint };
		Scene.SendMessage("OnGUI");
	}

	// A key pressed for one frame and released, then frames for its animation to finish.
	public static void Press(string key)
	{
		Frame(key);
		for (int i = 0; i < FramesPerKey && !Application.quitRequested; i++) Frame();
	}
}
