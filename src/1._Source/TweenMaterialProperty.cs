using System.Collections;
using UnityEngine;

/// <summary>
/// Modifies material property over time. Mimics much of iTween API.
/// </summary>
public class TweenMaterialProperty : MonoBehaviour
{
    /// <summary>
    /// Property value type
    /// </summary>
    public enum MaterialType
    {
        Float,
        Color
    }
    
    /// <summary>
    /// Material property value type
    /// </summary>
    public MaterialType Type;
    /// <summary>
    /// Index of material to modify
    /// </summary>
    public int MaterialIndex;
    /// <summary>
    /// Name of shader property
    /// </summary>
    public string PropertyName;
    
    public bool UseSharedMaterial = true;
    /// <summary>
    /// Transition duration in seconds
    /// </summary>
    public float Time = 1;
    
    /// <summary>
    /// Start float value
    /// </summary>
    [HideInInspectorIf("Type", MaterialType.Color)]
    public float FromFloat;
    /// <summary>
    /// End float value
    /// </summary>
    [HideInInspectorIf("Type", MaterialType.Color)]
    public float ToFloat = 1;

    /// <summary>
    /// Start color value
    /// </summary>
    [HideInInspectorIf("Type", MaterialType.Float)]
    public Color FromColor;
    /// <summary>
    /// End color value
    /// </summary>
    [HideInInspectorIf("Type", MaterialType.Float)]
    public Color ToColor;

    /// <summary>
    /// What to do after tweening
    /// None will destroy this component.
    /// Loop will start over from From value.
    /// Pingpong will alternate between From -> To and To -> From
    /// </summary>
    public iTween.LoopType LoopType;
    /// <summary>
    /// Ease type. Same as iTween.
    /// </summary>
    public iTween.EaseType EaseType;

    private Material _material;
    /// <summary>
    /// Flips between 1 and -1 at each ping-pong completion. -1 means the next tween runs To -&gt;
    /// From.
    /// </summary>
    private int _direction = 1;

    /// <summary>
    /// iTween calls OnUpdateFloat, OnUpdateColor and OnComplete by name on this gameObject.
    /// Renaming them breaks the callbacks without a compile error.
    /// </summary>
    private void StartTween(bool reverse = false)
    {
        var settings = new Hashtable();
        settings.Add("time", Time);
        settings.Add("easetype", EaseType);
        settings.Add("onupdatetarget", gameObject);
        settings.Add("oncomplete", "OnComplete");

        switch (Type)
        {
            case MaterialType.Float:
                settings.Add("from", reverse ? ToFloat : FromFloat);
                settings.Add("to", reverse ? FromFloat : ToFloat);
                settings.Add("onupdate", "OnUpdateFloat");
                break;
            case MaterialType.Color:
                settings.Add("from", reverse ? ToColor : FromColor);
                settings.Add("to", reverse ? FromColor : ToColor);
                settings.Add("onupdate", "OnUpdateColor");
                break;
        }

        iTween.ValueTo(gameObject, settings);
    }

    private void OnUpdateColor(Color value)
    {
        _material.SetColor(PropertyName, value);
    }

    private void OnUpdateFloat(float value)
    {
        _material.SetFloat(PropertyName, value);
    }

    private void OnComplete()
    {
        switch (LoopType)
        {
            // Destroys only this component. The material keeps its last value.
            case iTween.LoopType.none:
                Destroy(this);
                break;
            case iTween.LoopType.loop:
                StartTween();
                break;
            case iTween.LoopType.pingPong:
                // The first completion sets -1 and plays reversed. The next sets 1 and plays
                // forward, and so on.
                StartTween((_direction *= -1) == -1);
                break;
        }
    }

    public void Start()
    {
        // An out-of-range index falls back to renderer.material. Reading renderer.materials gives
        // this renderer its own material instances.
        if (MaterialIndex >= 0 && MaterialIndex < renderer.materials.Length)
        {
            _material = renderer.materials[MaterialIndex];
        }
        else
        {
            _material = renderer.material;
        }

        if (_material == null)
        {
            Debug.LogWarning("No material attached to renderer.", gameObject);
            // Without a material, no tween is started and the component stays.
            return;
        }
        
        StartTween();
    }    
}
