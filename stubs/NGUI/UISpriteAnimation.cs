// Stand-in for UISpriteAnimation (NGUI): plays the UISprite's frames (the atlas sprites named namePrefix*); there is no atlas here, so no frame is shown and it plays until paused.
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class UISpriteAnimation : MonoBehaviour
{
	[SerializeField] protected int mFPS = 30;

	bool mActive = true;

	public int framesPerSecond { get { return mFPS; } }
	public bool isPlaying { get { return mActive; } }

	public void Play() { mActive = true; }
	public void Pause() { mActive = false; }

	public void ResetToBeginning() { mActive = true; }
}
