using System;
using UnityEngine;

/// <summary>
/// The platform the game runs on.
/// </summary>
public static class Platforms
{
    /// <summary>
    /// Android on an Android device; Urban (the desktop build) anywhere else.
    /// </summary>
    public static Platform platform
    {
        get { return OperatingSystem.IsAndroid() ? Platform.Android : Platform.Urban; }
    }

    public static bool IsiOS
    {
        get { return OperatingSystem.IsIOS(); }
    }

    /// <summary>
    /// True on a phone (the small-screen iPhone GUI).
    /// </summary>
    public static bool IsPhone
    {
        get { return IsiOS && SystemInfo.deviceModel.StartsWith("iPhone"); }
    }
}
