// Stand-in for the Google Play APK-expansion (OBB) downloader plug-in: this machine has no external storage and no download service.
using System.IO;
using System.Linq;
using UnityEngine;

public static class GooglePlayDownloader
{
    /// <summary>The folder for expansion files on external storage: there is none here, so no path.</summary>
    public static string GetExpansionFilePath()
    {
        return null;
    }

    /// <summary>The main expansion file ("main.*.obb") in that folder, or null when it is not there.</summary>
    public static string GetMainOBBPath(string expansionFilePath)
    {
        if (string.IsNullOrEmpty(expansionFilePath) || !Directory.Exists(expansionFilePath))
            return null;
        return Directory.GetFiles(expansionFilePath, "main.*.obb").FirstOrDefault();
    }

    public static void FetchOBB()
    {
        Debug.LogWarning("GooglePlayDownloader: no download service on this machine.");
    }
}
