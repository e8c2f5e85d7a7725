// Stand-in for the Google Play APK-expansion (OBB) downloader plug-in: this machine has no external storage and no download service.
using UnityEngine;

public static class GooglePlayDownloader
{
    /// <summary>The folder for expansion files on external storage: there is none here, so no path.</summary>
    public static string GetExpansionFilePath()
    {
        return null;
    }

    /// <summary>The main expansion file in that folder: there is none here.</summary>
    public static string GetMainOBBPath(string expansionFilePath)
    {
        return null;
    }

    public static void FetchOBB()
    {
        Debug.LogWarning("GooglePlayDownloader: no download service on this machine.");
    }
}
