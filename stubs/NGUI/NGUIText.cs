// Stand-in for NGUIText (NGUI): the [rrggbb] colour codes of NGUI's rich text.
using System.Text.RegularExpressions;
using UnityEngine;

public static class NGUIText
{
	static readonly Regex Symbols = new Regex(@"\[(?:[0-9a-fA-F]{6}|[0-9a-fA-F]{8}|-|/?[bisuBISU]|/?sub|/?sup|/?url(?:=[^\]]*)?|/?c)\]");

	/// <summary>"RRGGBB" (upper-case hex) of the colour, for a [RRGGBB] code.</summary>
	public static string EncodeColor(Color c)
	{
		return string.Format("{0:X2}{1:X2}{2:X2}", Byte(c.r), Byte(c.g), Byte(c.b));
	}

	/// <summary>The colour of the six hex digits at offset ("29cc29"); a non-hex digit counts as F, as in NGUI.</summary>
	public static Color ParseColor(string text, int offset = 0)
	{
		return new Color(Hex(text, offset) / 255f, Hex(text, offset + 2) / 255f, Hex(text, offset + 4) / 255f);
	}

	/// <summary>The text without its colour and style codes.</summary>
	public static string StripSymbols(string text) { return text == null ? null : Symbols.Replace(text, ""); }

	static int Byte(float v) { return Mathf.RoundToInt(Mathf.Clamp01(v) * 255f); }

	static int Hex(string text, int at) { return (Digit(text[at]) << 4) | Digit(text[at + 1]); }

	static int Digit(char ch)
	{
		if (ch >= '0' && ch <= '9') return ch - '0';
		if (ch >= 'a' && ch <= 'f') return ch - 'a' + 10;
		if (ch >= 'A' && ch <= 'F') return ch - 'A' + 10;
		return 0xF;
	}
}
