// The version of this build. Savegames store both values; Game.Load refuses a savegame with a higher VersionID.
public static class BuildInfo
{
    public const string Version = "1.0.0";

    // Version as a number: major * 10000 + minor * 100 + patch.
    public const int VersionID = 10000;
}
