// Stands in for the Unity engine (no engine here): Time, Debug, Screen, Application, Cursor, Resources and their enums.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime, time, smoothDeltaTime;
		public static float timeScale = 1f;

		// the host's frame step: scaled by timeScale, as Unity's deltaTime is
		public static void Advance(float step)
		{
			deltaTime = step * timeScale;
			time += deltaTime;
			smoothDeltaTime = deltaTime;
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.Error.WriteLine(message);
		public static void LogError(object message) => Console.Error.WriteLine(message);
	}

	public struct Resolution
	{
		public int refreshRate;
	}

	public static class Screen
	{
		public static int width = 1920, height = 1080;
		public static Resolution currentResolution => new Resolution { refreshRate = 60 };
	}

	public enum SystemLanguage { Chinese, ChineseSimplified, ChineseTraditional, English, French, German, Italian, Japanese, Korean, Portuguese, Russian, Spanish }

	public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, OSXPlayer, Android, IPhonePlayer }

	public static class Application
	{
		public static int targetFrameRate = -1;
		public static bool isFocused = true;
		public static bool quitRequested;
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer; // the host sets the one it runs as

		// where Unity's Linux player keeps a game's data: ~/.config/unity3d/<company>/<product>
		public static string persistentDataPath => Environment.GetEnvironmentVariable("HOME") + "/.config/unity3d/DefaultCompany/Game";

		// the language of the LANG locale (e.g. "fr_FR.UTF-8")
		public static SystemLanguage systemLanguage
		{
			get
			{
				string lang = Environment.GetEnvironmentVariable("LANG") ?? "";
				if (lang.StartsWith("zh_CN")) return SystemLanguage.ChineseSimplified;
				if (lang.StartsWith("zh_TW")) return SystemLanguage.ChineseTraditional;
				switch (lang.Length >= 2 ? lang.Substring(0, 2) : lang)
				{
					case "zh": return SystemLanguage.Chinese;
					case "fr": return SystemLanguage.French;
					case "de": return SystemLanguage.German;
					case "it": return SystemLanguage.Italian;
					case "ja": return SystemLanguage.Japanese;
					case "ko": return SystemLanguage.Korean;
					case "pt": return SystemLanguage.Portuguese;
					case "ru": return SystemLanguage.Russian;
					case "es": return SystemLanguage.Spanish;
					default: return SystemLanguage.English;
				}
			}
		}

		// no browser here: the address is logged
		public static void OpenURL(string url) => Debug.Log("OpenURL: " + url);

		// the host ends its frame loop when this is set
		public static void Quit() => quitRequested = true;
	}

	public static class Cursor
	{
		public static bool visible = true;
	}

	public static class Resources
	{
		// Resources/<path>.<any extension> beside the program: an image as a Texture2D, anything else as a TextAsset, nothing as null
		public static Object Load(string path)
		{
			string dir = Path.GetDirectoryName(Path.Combine(AppContext.BaseDirectory, "Resources", path));
			string name = Path.GetFileName(path);
			string file = Directory.Exists(dir)
				? Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
				: null;
			if (file == null) return null;
			string ext = Path.GetExtension(file).ToLowerInvariant();
			Object asset = ext == ".png" || ext == ".jpg" || ext == ".jpeg" ? Texture2D.FromImageHeader(File.ReadAllBytes(file)) : new TextAsset(File.ReadAllText(file));
			asset.name = name;
			return asset;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object asset = Load(path);
			return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
		}
	}
}
