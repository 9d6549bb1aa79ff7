/*
 * Draws textures, text and lines through Unity's immediate-mode GUI, sharing static state:
 * drawRect is the target, sourceRect is the texture region, and clamp with clampRect sets an
 * optional clipping box. Callers set drawRect, for example via SetDrawRect, before calling a draw
 * method. DrawTexture clips by shrinking drawRect and narrowing sourceRect to match, then restores
 * both. The file also builds the credits text from localized headings and counts its lines.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public partial class Draw : MonoBehaviour {

	/// <summary>
	/// Turns corner coordinates into origin plus size and turns clamping on for the ticket; for
	/// example, xMin 10 and xMax 50 give clampX 10 and clampWidth 40.
	/// </summary>
	private static void ClampTicketMinMax(ref DrawTicket ticket, double xMin, double yMin, double xMax, double yMax) {
		ticket.clamp = true;
		ticket.clampX = xMin;
		ticket.clampY = yMin;
		ticket.clampWidth = xMax - xMin;
		ticket.clampHeight = yMax - yMin;
	}
	private static void DrawTexture(Texture texture, Color color) {
		// Nothing is drawn or counted when DrawRectOnScreen returns false.
		if(!DrawRectOnScreen()) {
			return;
		}
		numDrawTextureCalls++;
		if(clamp) {
			float drawRectX = drawRect.x;
			float drawRectY = drawRect.y;
			float drawRectXMin = drawRect.xMin;
			float drawRectYMin = drawRect.yMin;
			float drawRectXMax = drawRect.xMax;
			float drawRectYMax = drawRect.yMax;
			
			float clampRectX = clampRect.x;
			float clampRectY = clampRect.y;
			float clampRectXMin = clampRect.xMin;
			float clampRectYMin = clampRect.yMin;
			float clampRectXMax = clampRect.xMax;
			float clampRectYMax = clampRect.yMax;
			// The comparisons are strict, so a rect that only touches the clamp box's edge draws
			// nothing.
			if(drawRectX < clampRectXMax && drawRectXMax > clampRectX && drawRectY < clampRectYMax && drawRectYMax > clampRectY) {
				// A clamp box with min above max draws nothing.
				if(clampRectXMin > clampRectXMax || clampRectYMin > clampRectYMax) {
					return;
				}
				Rect drawRectOld = drawRect;
			
				drawRect.xMin = Mathf.Max(drawRectXMin, clampRectXMin);
				drawRect.yMin = Mathf.Max(drawRectYMin, clampRectYMin);
				drawRect.xMax = Mathf.Min(drawRectXMax, clampRectXMax);
				drawRect.yMax = Mathf.Min(drawRectYMax, clampRectYMax);
			
				float drawRectOldXMin = drawRectOld.xMin;
				float drawRectOldYMin = drawRectOld.yMin;
				float drawRectOldWidth = drawRectOld.width;
				float drawRectOldHeight = drawRectOld.height;
				// Clipped edges become fractions of the old rect; for old x 0 and width 100
				// clipped to 20..100, xMin is 0.2 and xMax is 1.0.
				float xMin = (drawRect.xMin - drawRectOldXMin) / drawRectOldWidth;
				float yMin = (drawRect.yMin - drawRectOldYMin) / drawRectOldHeight;
				float xMax = (drawRect.xMax - drawRectOldXMin) / drawRectOldWidth;
				float yMax = (drawRect.yMax - drawRectOldYMin) / drawRectOldHeight;
				// The V range is flipped because texture coordinates count upward while GUI y
				// counts downward; y 0..0.5 becomes source y 0.5 with height 0.5.
				float newyMin = 1 - yMax;
				float newyMax = 1 - yMin;
				sourceRect.Set(xMin, newyMin, xMax - xMin, newyMax - newyMin);
			
				Graphics.DrawTexture(drawRect, texture, sourceRect, 0, 0, 0, 0, color, instance.Mat);
				// Both rects are restored so later draws start from the unclipped state.
				sourceRect = sourceRectFull;
				drawRect = drawRectOld;
			}
		} else {
			Graphics.DrawTexture(drawRect, texture, sourceRect, 0, 0, 0, 0, color, instance.Mat);
		}
	}
	/// <summary>
	/// The shared textguiStyle is changed in place, so these settings remain for later users of the
	/// style, and a font value matching neither case keeps the previous font.
	/// </summary>
	public static void DrawText(string text, Color color, TextAnchor alignment, int fontSize = 20, SquareFont font = SquareFont.Main) {
		textguiStyle.normal.textColor = color;
		textguiStyle.alignment = alignment;
		textguiStyle.fontSize = fontSize;
		
		switch(font) {
			case SquareFont.Main:
				textguiStyle.font = instance.MainFont;
				textguiStyle.fontStyle = FontStyle.Normal;
				break;
			case SquareFont.FixedWidth:
				textguiStyle.font = instance.FixedWidthFont;
				textguiStyle.fontStyle = FontStyle.Normal;
				break;
		}
		GUI.Label(drawRect, text, textguiStyle);
	}
	private static void DrawLine(Vector2 start, Vector2 end, int width, Color color) {
		Vector2 delta = end - start;
		// Atan covers only -90..90 degrees, so lines pointing left get 180 added; a zero-length
		// line gives 0/0, which is NaN.
		float rotation = Mathf.Rad2Deg * (Mathf.Atan(delta.y / delta.x));
		if(delta.x < 0) {
			rotation += 180;
		}
		// width / 2 is already integer division, so width 5 gives 2.
		int halfWidth = (int)Mathf.Floor(width / 2);
		// A horizontal bar of the line's length is drawn centred on start.y inside a GUI matrix
		// rotated about start, and the matrix is rotated back afterwards.
		GUIUtility.RotateAroundPivot(rotation, start);
		SetDrawRect(start.x, start.y - halfWidth, delta.magnitude, width);
		Graphics.DrawTexture(drawRect, instance.FullWhiteTex, sourceRect, 0, 0, 0, 0, color, instance.Mat);
		GUIUtility.RotateAroundPivot(-rotation, start);
	}
	private static void DrawLine(float x1, float y1, float x2, float y2, int width, Color color) {
		DrawLine(new Vector2(x1, y1), new Vector2(x2, y2), width, color);
	}
	//h, s, v, a all values from 0 to 1
	public static Color HSVToRGBGUI(float h, float s, float v, float a = 1) {
		// RGB and alpha are all halved; h 0, s 1, v 1, a 1 gives (0.5, 0, 0, 0.5).
		Color color = Color.HSVToRGB(h, s, v);
		color.r /= 2;
		color.g /= 2;
		color.b /= 2;
		color.a = a / 2;
		return color;
	}
	public static void ConstructCreditsString() {
		// Placeholders {0} to {8} receive the nine localized headings in order.
		creditsString = string.Format(@"{0}
Alex Marlow



{1}
Robin Vale



{2}
Kestrel







{3}
Lena Brooks
Tomas Reyes
jules k
Milo Fenwick
Ivo Maric
Nora Pike
Felix Arden
quillbit
mossfern
tangleroot
Rowan Steele
Caleb Moore
Rafael D. Lenz
Hugo Brannigan
Simon Hale
Theo Varga
Luke Danner
Paul Render
Adam Wren
Ko Vanta
side_ro
Victor Alcaraz-Mendel
Andres Bellamonte
Leo Moore
Pindlewick
Sam Ortiz (Quillfen)
Danny Cheng
Goatcraftery
Peter Walsh
Lanternglow



{4}
Glen Ashford
Mark Allen Rivera
Fergus Lyle
Declan Moreau
Kyle Benson
contendor
Milo Holt
Carl Dempsey
ferno
Linda Carver
Temira
My family
Ysolde Farrow



Thanks to ferno for making Sokosoko,
which this game is heavily inspired by





Video Game Development Club @ UCSD

Indie Creatives San Diego

IGDA San Diego

OC Indie Developers

Thinky puzzle games community

Development stream followers

Independent Games Festival

IndieCade

Stephen's Sausage Roll by Martin Greaves

The Witness by Thekla, Inc.

Recursed by Gearwhistle



{5}





{6}

{7}
Jost by Hal Winters
Bahnschrift by Evan Lowe
Inconsolata by Rene Marchal

{8}
FMOD Studio by Firelight Technologies Pty Ltd
Steamworks.NET
Free Controllers & Keyboard Prompts by Dorian (Vexo) Calder


", new object[] {
			_("Credits_AGameBy", ""),
			_("Credits_WithSoundBy", ""),
			_("Credits_Localization", ""),
			_("Credits_Playtesters", ""),
			_("Credits_SpecialThanks", ""),
			_("Credits_ThanksEveryone", ""),
			_("Credits_Unity", ""),
			_("Credits_Fonts", ""),
			_("Credits_Resources", "")
		});
		// Counts "\n" characters, so creditsLines is the number of line breaks.
		creditsLines = Regex.Matches(creditsString, "\n").Count;
	}
}
