/*
 * Shows a single options dialog, created from Resources on first use and kept across scene loads.
 * Its toggles start from the current cloud and audio settings. BTN_Close writes the toggles back,
 * hides the dialog, then runs the callback passed to the latest Show.
 */
using System;
using UnityEngine;

/// <summary>
/// The options dialog shown on the first start: cloud save, music and sound effects. Closing it applies the
/// choices and runs the callback given to Show.
/// </summary>
public class GUIOptions : MonoBehaviour
{
	private const string RESOURCE_PATH = "Prefabs/GUI/GUI-Options";

	[SerializeField]
	private UIToggle _cloudToggle;
	[SerializeField]
	private UIToggle _musicToggle;
	[SerializeField]
	private UIToggle _soundFXToggle;

	private Action _onClosed;

	public static GUIOptions Instance { get; private set; }

	public static void Show(Action onClosed)
	{
		if(Instance == null)
		{
			var prefab = Resources.Load(RESOURCE_PATH, typeof(GUIOptions));
			if(prefab == null)
			{
				Debug.LogError("Missing prefab for GUIOptions!");
				return;
			}

			Instance = Instantiate(prefab) as GUIOptions;
			if(Instance == null)
			{
				Debug.LogError("Failed instantiating GUIOptions!");
				return;
			}
			DontDestroyOnLoad(Instance.gameObject);
		}

		Instance._onClosed = onClosed;
		if(Instance._cloudToggle != null)
			Instance._cloudToggle.value = Cloud.IsEnabled;
		if(Instance._musicToggle != null)
			Instance._musicToggle.value = Audio.MusicEnabled;
		if(Instance._soundFXToggle != null)
			Instance._soundFXToggle.value = Audio.SoundFXEnabled;
		Instance.gameObject.SetActive(true);
	}

	#region NGUI Buttons

	public void BTN_Close()
	{
		// Cloud is set only when the choice differs from its current state, while music and sound
		// are written every time.
		if(_cloudToggle != null && Cloud.IsEnabled != _cloudToggle.value)
			Cloud.IsEnabled = _cloudToggle.value;
		if(_musicToggle != null)
			Audio.MusicEnabled = _musicToggle.value;
		if(_soundFXToggle != null)
			Audio.SoundFXEnabled = _soundFXToggle.value;

		gameObject.SetActive(false);

		Action onClosed = _onClosed;
		// The field is cleared before the call, so each callback runs at most once, and a Show
		// made from inside it keeps its new callback.
		_onClosed = null;
		if(onClosed != null)
			onClosed();
	}

	#endregion

	public void OnDestroy()
	{
		if(Instance == this)
			Instance = null;
	}
}
