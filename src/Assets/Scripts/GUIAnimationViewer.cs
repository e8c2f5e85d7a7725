/*
 * Plays a list of image-and-text sequences one after another on a single viewer, created from
 * Resources on the first Play. Play starts the coroutine and sets IsPlaying. The coroutine clears
 * IsPlaying and hides the object when done, and BTN_Next ends only the sequence on screen.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays a level's outro: shows each GUIAnimationSequence (image and text) for its duration or until skipped.
/// </summary>
public class GUIAnimationViewer : MonoBehaviour
{
	private const string RESOURCE_PATH = "Prefabs/GUI/GUI-AnimationViewer";

	[SerializeField]
	private UITexture _texture;
	[SerializeField]
	private UILabel _label;

	private bool _skip;

	private static GUIAnimationViewer _instance;
	public static bool IsPlaying { get; private set; }

	public static void Play(GUIAnimationSequence[] sequences)
	{
		if(sequences == null || sequences.Length == 0)
			return;

		if(_instance == null)
		{
			var prefab = Resources.Load(RESOURCE_PATH, typeof(GUIAnimationViewer));
			if(prefab == null)
			{
				Debug.LogError("Missing prefab for GUIAnimationViewer!");
				return;
			}

			_instance = Instantiate(prefab) as GUIAnimationViewer;
			if(_instance == null)
			{
				Debug.LogError("Failed instantiating GUIAnimationViewer!");
				return;
			}
		}

		IsPlaying = true;
		_instance.gameObject.SetActive(true);
		// A second Play cancels the list already running, so only the newest list is shown.
		_instance.StopAllCoroutines();
		_instance.StartCoroutine(_instance.PlayRoutine(sequences));
	}

	private IEnumerator PlayRoutine(GUIAnimationSequence[] sequences)
	{
		foreach(GUIAnimationSequence sequence in sequences)
		{
			if(sequence == null)
				continue;

			if(_texture != null)
				_texture.mainTexture = sequence.Image;
			if(_label != null)
				_label.text = sequence.Text;

			// Reset for each sequence, so a press skips only the current one. A Duration of zero
			// or less moves on without waiting a frame.
			_skip = false;
			float endTime = Time.time + sequence.Duration;
			while(!_skip && Time.time < endTime)
				yield return null;
		}

		IsPlaying = false;
		gameObject.SetActive(false);
	}

	#region NGUI Buttons

	public void BTN_Next()
	{
		_skip = true;
	}

	#endregion

	public void OnDestroy()
	{
		// The coroutine dies with the object, so IsPlaying is also cleared here.
		if(_instance == this)
		{
			_instance = null;
			IsPlaying = false;
		}
	}
}
