// Stand-in for UISpriteAnimation (NGUI): steps the UISprite through its frames (the atlas sprites named namePrefix*, listed in 'frames' as there is no atlas).
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class UISpriteAnimation : MonoBehaviour
{
	[SerializeField] protected int mFPS = 30;
	public bool loop = true;
	public List<string> frames = new List<string>();

	UISprite mSprite;
	float mDelta;
	int mIndex;
	bool mActive = true;

	public int framesPerSecond { get { return mFPS; } set { mFPS = value; } }
	public bool isPlaying { get { return mActive; } }

	public void Play() { mActive = true; }
	public void Pause() { mActive = false; }

	public void ResetToBeginning()
	{
		mActive = true;
		mIndex = 0;
		mDelta = 0f;
		ShowFrame();
	}

	void Update()
	{
		if (!mActive || frames.Count < 2 || mFPS <= 0) return;
		mDelta += RealTime.deltaTime;
		float rate = 1f / mFPS;
		if (mDelta < rate) return;
		mDelta -= rate;
		if (++mIndex >= frames.Count)
		{
			mIndex = 0;
			mActive = loop;
		}
		if (mActive) ShowFrame();
	}

	void ShowFrame()
	{
		if (mSprite == null) mSprite = GetComponent<UISprite>();
		if (mSprite != null && mIndex < frames.Count) mSprite.spriteName = frames[mIndex];
	}
}
