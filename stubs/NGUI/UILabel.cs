// Stand-in for UILabel (NGUI): keeps its text and lays it out with fixed-size glyphs (half the font size wide) instead of a font.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Overflow { ShrinkContent, ResizeFreely }

	[SerializeField] protected string mText = "";
	[SerializeField] protected int mFontSize = 16;
	public Color effectColor = Color.black;
	public Overflow overflowMethod = Overflow.ShrinkContent;

	public string text { get { return mText; } set { mText = value ?? ""; ProcessText(); } }
	public int fontSize { get { return mFontSize; } set { mFontSize = value; ProcessText(); } }

	/// <summary>Size of the printed text: the widest wrapped line by the number of lines.</summary>
	public Vector2 printedSize
	{
		get
		{
			if (mText.Length == 0) return new Vector2(0, 0);
			float glyph = mFontSize * 0.5f;
			int maxChars = overflowMethod == Overflow.ResizeFreely ? int.MaxValue : Mathf.Max(1, (int)(width / glyph));
			int lines = 0, widest = 0;
			foreach (string paragraph in NGUIText.StripSymbols(mText).Split('\n'))
			{
				int len = 0;
				lines++;
				foreach (string word in paragraph.Split(' '))
				{
					if (len > 0 && len + 1 + word.Length > maxChars) { widest = Mathf.Max(widest, len); lines++; len = word.Length; }
					else len = len == 0 ? word.Length : len + 1 + word.Length;
				}
				widest = Mathf.Max(widest, len);
			}
			return new Vector2(widest * glyph, lines * mFontSize);
		}
	}

	void ProcessText()
	{
		if (overflowMethod != Overflow.ResizeFreely) return;
		Vector2 size = printedSize;
		width = Mathf.Max(2, Mathf.CeilToInt(size.x));
		height = Mathf.Max(2, Mathf.CeilToInt(size.y));
	}

	/// <summary>Fits the widget to its text where the overflow method lets the size follow the text.</summary>
	public void MakePixelPerfect()
	{
		ProcessText();
		transform.localPosition = new Vector3(Mathf.RoundToInt(transform.localPosition.x), Mathf.RoundToInt(transform.localPosition.y), transform.localPosition.z);
	}
}
