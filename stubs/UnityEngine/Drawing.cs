// Stands in for the Unity engine (no engine here): textures, GUI and drawing. No renderer: draw calls are only recorded.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }

		// the pixels are not decoded: a blank (clear) image of the texture's size
		public Color[] GetPixels() => new Color[width * height];

		// the size read from a PNG's IHDR chunk or a JPEG's start-of-frame segment
		internal static Texture2D FromImageHeader(byte[] b)
		{
			int BE16(int i) => b[i] << 8 | b[i + 1];
			if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P')
				return new Texture2D(BE16(16) << 16 | BE16(18), BE16(20) << 16 | BE16(22));
			for (int i = 2; i + 9 < b.Length && b[i] == 0xFF; i += 2 + BE16(i + 2))
				if (b[i + 1] >= 0xC0 && b[i + 1] <= 0xC3)
					return new Texture2D(BE16(i + 7), BE16(i + 5));
			return new Texture2D(0, 0);
		}
	}

	public class Material : Object { }

	public class Font : Object { }

	public class TextAsset : Object
	{
		public string text { get; }
		public TextAsset(string text) { this.text = text; }
	}

	public class DrawCall
	{
		public Rect rect;
		public Texture texture;
		public Color color;
		public string text;
	}

	public static class Graphics
	{
		// this frame's draw calls; the host clears the list each frame
		public static List<DrawCall> calls = new List<DrawCall>();

		public static void DrawTexture(Rect screenRect, Texture texture, Rect sourceRect, int leftBorder, int rightBorder, int topBorder, int bottomBorder, Color color, Material mat)
			=> calls.Add(new DrawCall { rect = screenRect, texture = texture, color = color });
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public TextAnchor alignment;
		public GUIStyleState normal = new GUIStyleState();

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			font = other.font;
			fontSize = other.fontSize;
			fontStyle = other.fontStyle;
			alignment = other.alignment;
			normal = new GUIStyleState { textColor = other.normal.textColor };
		}
	}

	public class GUISkin : Object
	{
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

		// the skin's style of that name (white text, as the default skin's label)
		public GUIStyle GetStyle(string styleName)
		{
			if (!styles.TryGetValue(styleName, out GUIStyle style))
				styles[styleName] = style = new GUIStyle { normal = { textColor = Color.white } };
			return style;
		}
	}

	public static class GUI
	{
		public static GUISkin skin = new GUISkin();

		public static void Label(Rect position, string text) => calls.Add(new DrawCall { rect = position, text = text, color = Color.white });
		public static void Label(Rect position, string text, GUIStyle style) => calls.Add(new DrawCall { rect = position, text = text, color = style.normal.textColor });

		static List<DrawCall> calls => Graphics.calls;
	}

	public static class GUIUtility
	{
		// Unity turns the GUI matrix here; with no renderer nothing is drawn through it, so draw calls keep their unrotated rects
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
	}

	public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout }

	public class Event
	{
		// set by the host before it sends OnGUI
		public static Event current;
		public EventType type;
	}

	public static class ScreenCapture
	{
		// a blank (black) PNG of the screen's size
		public static void CaptureScreenshot(string filename)
		{
			int w = Screen.width, h = Screen.height;
			MemoryStream idat = new MemoryStream();
			using (ZLibStream z = new ZLibStream(idat, CompressionLevel.Fastest, true))
			{
				byte[] row = new byte[1 + 3 * w]; // filter byte 0, then RGB
				for (int y = 0; y < h; y++) z.Write(row);
			}
			using FileStream f = File.Create(filename);
			f.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 });
			Chunk(f, "IHDR", new byte[] { (byte)(w >> 24), (byte)(w >> 16), (byte)(w >> 8), (byte)w, (byte)(h >> 24), (byte)(h >> 16), (byte)(h >> 8), (byte)h, 8, 2, 0, 0, 0 });
			Chunk(f, "IDAT", idat.ToArray());
			Chunk(f, "IEND", new byte[0]);
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] body = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
			data.CopyTo(body, 4);
			uint crc = 0xFFFFFFFF;
			foreach (byte b in body)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
			}
			crc = ~crc;
			WriteBE(s, (uint)data.Length);
			s.Write(body);
			WriteBE(s, crc);
		}

		static void WriteBE(Stream s, uint v) => s.Write(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
	}
}
