// Stand-in for FingerGestures (touch gesture plug-in): the gestures its recognisers hand to GameController.OnTap/OnDoubleTap/OnLongPress.
using UnityEngine;

public abstract class Gesture
{
    /// <summary>Screen position of the finger.</summary>
    public Vector2 Position { get; set; }

    /// <summary>The object under the finger (raycast by the recogniser), or null.</summary>
    public GameObject Selection { get; set; }
}

public class TapGesture : Gesture
{
}

public class LongPressGesture : Gesture
{
}
