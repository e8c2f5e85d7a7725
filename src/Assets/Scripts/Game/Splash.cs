using System.Collections;
using UnityEngine;

public class SplashScreen : MonoBehaviour
{
	public IEnumerator Start()
	{
		// Wait for LVL check to finish
		float startTime = Time.realtimeSinceStartup;

		AndroidCheckLVL.Instance.Run();
		while(AndroidCheckLVL.Instance.IsRunning)
		{
			yield return null;
		}

		if(AndroidCheckLVL.Instance.Response != AndroidCheckLVL.LVLResponse.Licensed)
		{
			GUIInfoBox.Show(Localization.Get("ANDROID_LVL_CHECK_FAIL_HEADER"),
				string.Format(Localization.Get("ANDROID_LVL_CHECK_FAIL_BODY"), AndroidCheckLVL.Instance.ResponseCode),
				delegate
				{
					Application.Quit();
				});

			// Unlicensed runs stop here, and the info box's callback quits the app.
			yield break;
		}

		// Initialize the game
		Game.Init(false);
		while(!Game.IsInitialized)
		{
			yield return null;
		}

		// Wait for 3 seconds minimum
		while(Time.realtimeSinceStartup - startTime < 3f)
		{
			yield return null;
		}

		// Fade out
		CameraFade.StartAlphaFade(Color.black, false, 1.5f, 0f, OnFadeOutComplete);
	}

	void OnFadeOutComplete()
	{
		// Show the options dialog the first time the game is run
		if(PlayerPrefs.GetInt("OPTIONS_SET_CLOUD", 0) == 0)
		{
			// An empty scene is loaded to sit behind the options dialog.
			Application.LoadLevel("GUI-Blank");
			GUIOptions.Show(OnOptionsSet);
		}
		else
		{
			Load();
		}
	}

	static void OnOptionsSet()
	{
		// The options dialog doesn't have to be shown again after it's first closed
		PlayerPrefs.SetInt("OPTIONS_SET_CLOUD", 1);
		PlayerPrefs.Save();

		Load();
	}

	static void Load()
	{
		Game.Load(true, false);
	}
}
