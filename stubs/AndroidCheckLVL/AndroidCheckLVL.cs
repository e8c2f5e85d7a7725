// Stand-in for the Android licence check (LVL) plug-in: there is no Google Play licence server here, so it always refuses.
using System.Collections;

public class AndroidCheckLVL
{
    public enum LVLResponse
    {
        Licensed = 0x0100,
        NotLicensed = 0x0231
    }

    private static AndroidCheckLVL _instance;

    public static AndroidCheckLVL Instance
    {
        get { return _instance ?? (_instance = new AndroidCheckLVL()); }
    }

    public bool IsRunning { get; private set; }

    /// <summary>The server's answer: never Licensed, whatever is done.</summary>
    public LVLResponse Response
    {
        get { return LVLResponse.NotLicensed; }
    }

    public int ResponseCode
    {
        get { return (int)Response; }
    }

    /// <summary>Asks the licence server; the answer (not licensed) comes a frame later.</summary>
    public void Run()
    {
        IsRunning = true;
        TaskManager.StartTask(Check());
    }

    private IEnumerator Check()
    {
        yield return null;
        IsRunning = false;
    }
}
