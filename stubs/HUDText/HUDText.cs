// Stand-in for HUDText (Tasharen HUD Text, NGUI add-on): floating texts, each a child label (with an optional icon) that stays, fades over a second and goes.
using System.Collections.Generic;
using UnityEngine;

public class HUDText : MonoBehaviour
{
	class Entry
	{
		public float time;
		public float stay;
		public UILabel label;
		public UI2DSprite icon;
	}

	public int fontSize = 20;
	public float fadeTime = 1f;
	public float spacing = 24f;

	readonly List<Entry> mList = new List<Entry>();

	/// <summary>Shows obj (a number or text) in colour c for stayDuration seconds, then fades it out.</summary>
	public void Add(object obj, Color c, float stayDuration, Sprite icon = null)
	{
		if (!enabled || obj == null) return;
		GameObject go = new GameObject("HUDText");
		go.layer = gameObject.layer;
		go.transform.parent = transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		Entry entry = new Entry { time = RealTime.time, stay = stayDuration };
		entry.label = go.AddComponent<UILabel>();
		entry.label.overflowMethod = UILabel.Overflow.ResizeFreely;
		entry.label.fontSize = fontSize;
		entry.label.color = c;
		// Each number gets its own entry here, zero included; HUDText skips zero and adds a
		// same-signed number to one shown within the last second.
		entry.label.text = obj is int || obj is float || obj is double || obj is long ? Number(System.Convert.ToDouble(obj)) : obj.ToString();
		if (icon != null)
		{
			GameObject iconGo = new GameObject("Icon");
			iconGo.layer = gameObject.layer;
			iconGo.transform.parent = go.transform;
			iconGo.transform.localPosition = new Vector3(-(entry.label.width + fontSize) * 0.5f, 0f, 0f);
			iconGo.transform.localScale = Vector3.one;
			entry.icon = iconGo.AddComponent<UI2DSprite>();
			entry.icon.sprite2D = icon;
			entry.icon.width = entry.icon.height = fontSize;
		}
		mList.Add(entry);
		Arrange();
	}

	/// <summary>A number is shown rounded, with its sign.</summary>
	static string Number(double value)
	{
		long rounded = (long)System.Math.Round(value);
		return rounded > 0 ? "+" + rounded : rounded.ToString();
	}

	void Update()
	{
		float time = RealTime.time;
		bool removed = false;
		for (int i = mList.Count - 1; i >= 0; i--)
		{
			Entry e = mList[i];
			float fade = time - e.time - e.stay;
			if (e.label == null || fade >= fadeTime)
			{
				if (e.label != null) Destroy(e.label.gameObject);
				mList.RemoveAt(i);
				removed = true;
				continue;
			}
			float alpha = fade > 0f ? 1f - fade / fadeTime : 1f;
			e.label.alpha = alpha;
			if (e.icon != null) e.icon.alpha = alpha;
		}
		if (removed) Arrange();
	}

	void OnDisable()
	{
		foreach (Entry e in mList)
			if (e.label != null) Destroy(e.label.gameObject);
		mList.Clear();
	}

	/// <summary>Newest entry at the bottom, older ones stacked above it.</summary>
	void Arrange()
	{
		for (int i = 0; i < mList.Count; i++)
			if (mList[i].label != null)
				mList[i].label.transform.localPosition = new Vector3(0f, (mList.Count - 1 - i) * spacing, 0f);
	}
}
