/*
 * Turns a wheel and relabels it when the current GameController reports a new wind of magic, and
 * scales the whole object up or down on request. Start subscribes to the controller's wind event
 * and shows the current wind at once. OnDestroy unsubscribes.
 */
using UnityEngine;

/// <summary>
/// The wheel of magic in the battle's top panel: turns to the current wind of magic; the tutorial enlarges it.
/// </summary>
public class GUIWheelOfMagic : MonoBehaviour
{
    public Transform Wheel;
    public UILabel WindLabel;
    public float MaximizedScale = 2f;
    public float RotationTime = 0.5f;

    /// <summary>
    /// Recorded in Start, so Maximize and Minimize scale relative to the scale set in the scene
    /// rather than to one.
    /// </summary>
    private Vector3 _scale = Vector3.one;

    public void Maximize(float time)
    {
        TweenScale.Begin(gameObject, time, _scale * MaximizedScale);
    }

    public void Minimize(float time)
    {
        TweenScale.Begin(gameObject, time, _scale);
    }

    private void Refresh(WindsOfMagic wind)
    {
        if (WindLabel != null)
            WindLabel.text = wind == WindsOfMagic.None ? string.Empty : Localization.Get(string.Format("WIND_{0}", wind.ToString().ToUpper()));

        if (Wheel != null && wind != WindsOfMagic.None)
            TweenRotation.Begin(Wheel.gameObject, RotationTime, Quaternion.Euler(0, 0, -45f * ((int)wind - 1)));
    }

    private void OnWindDirectionChanged(GameController controller, WindsOfMagic wind)
    {
        Refresh(wind);
    }

    public void Start()
    {
        _scale = transform.localScale;

        if (GameController.Current != null)
        {
            GameController.Current.WindDirectionChanged += OnWindDirectionChanged;
            Refresh(GameController.Current.CurrentWindDirection);
        }
    }

    public void OnDestroy()
    {
        if (GameController.Current != null)
            GameController.Current.WindDirectionChanged -= OnWindDirectionChanged;
    }
}
