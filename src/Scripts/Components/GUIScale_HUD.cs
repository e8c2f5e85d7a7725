/*
 * Scales an object by its distance from a camera, moving linearly from MinScale to MaxScale as the
 * distance goes from MinDistance to MaxDistance.
 */
using UnityEngine;

public class GUIScaleHUD : MonoBehaviour
{
    public Transform CameraTarget;
    public Transform Target;
    public Vector3 MinScale = Vector3.one * 0.5f;
    public Vector3 MaxScale = Vector3.one;
    public float MinDistance = 10f;
    public float MaxDistance = 50f;

    public void Start()
    {
        if (Target == null)
            Target = transform;

        // Uses the game controller's camera if a controller exists, otherwise the main camera.
        if (CameraTarget == null)
        {
            if (GameController.Current != null)
                CameraTarget = GameController.Current.Camera.transform;
            else
                CameraTarget = Camera.main.transform;
        }
    }

    public void LateUpdate()
    {
        if (CameraTarget == null || Target == null)
            return;

        float distance = Vector3.Distance(Target.position, CameraTarget.position);
        // InverseLerp clamps to 0..1; with the defaults, 30 units gives 0.5 and scale 0.75, while
        // under 10 or over 50 stays at 0.5 or 1.
        float value = Mathf.InverseLerp(MinDistance, MaxDistance, distance);
        transform.localScale = Vector3.Lerp(MinScale, MaxScale, value);
    }
}
