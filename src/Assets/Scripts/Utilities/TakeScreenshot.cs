/*
 * Pressing F9 saves a screenshot as screenshotN.png in the data folder, counting up until it finds
 * a free file name, at QualityModifier times the screen resolution.
 */
using System.IO;
using UnityEngine;

public class TakeScreenshot : MonoBehaviour
{
	public int QualityModifier = 4;

	private int screenshotCount = 0;

	private void Update()
	{
		if(Input.GetKeyDown(KeyCode.F9))
		{
			string filename;
			do
			{
				screenshotCount++;
				filename =
					Application.dataPath +
					"/screenshot" +
					screenshotCount +
					".png";
			}
			while(File.Exists(filename));

			Application.CaptureScreenshot(filename, QualityModifier);
		}
	}
}
