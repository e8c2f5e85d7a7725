// Stand-in for Localization (NGUI): texts by key from the CSV text asset Resources/Localization ("KEY,English" header, then "KEY,text" lines).
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
	static Dictionary<string, string> mDictionary;

	/// <summary>The text of the key, or the key itself when there is none.</summary>
	public static string Get(string key)
	{
		if (mDictionary == null) Load();
		string val;
		return key != null && mDictionary.TryGetValue(key, out val) ? val : key;
	}

	static void Load()
	{
		mDictionary = new Dictionary<string, string>();
		TextAsset asset = Resources.Load<TextAsset>("Localization");
		if (asset == null || asset.text == null) return;

		// CSV: quoted fields may hold commas, line breaks and "" for a quote; the first row is the header.
		string text = asset.text;
		List<string> row = new List<string>();
		StringBuilder field = new StringBuilder();
		bool quoted = false, header = true;
		for (int i = 0; i <= text.Length; i++)
		{
			char ch = i < text.Length ? text[i] : '\n';
			if (quoted)
			{
				if (ch != '"') field.Append(ch);
				else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
				else quoted = false;
			}
			else if (ch == '"') quoted = true;
			else if (ch == ',') { row.Add(field.ToString()); field.Length = 0; }
			else if (ch == '\n')
			{
				row.Add(field.ToString());
				field.Length = 0;
				if (!header && row.Count >= 2 && row[0].Length > 0) mDictionary[row[0]] = row[1].Replace("\\n", "\n");
				if (row.Count > 1 || row[0].Length > 0) header = false;
				row.Clear();
			}
			else if (ch != '\r') field.Append(ch);
		}
	}
}
