using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Makes the attached object transparent so that you can see through it.
/// Destroys itself after the transparency effect is removed
/// </summary>
public class AutoTransparent : MonoBehaviour
{
    /// <summary>
    /// Alpha the object is faded to while transparent; StayTransparent also sets it.
    /// </summary>
    private const float TARGET_TRANSPARANCY = .5f;
    private const float FALL_OFF = .5f;
    private float _transparency;
    private Material[] _materials;
    private readonly List<Shader> _shaders = new List<Shader>();
    private readonly List<Color> _colors = new List<Color>();

    public Shader ReplacementShader
    {
        get;
        set;
    }

    /// <summary>
    /// Freezes the transparency at the target transparency,
    /// removing the fall-off, keeping the object transparent
    /// </summary>
    public void StayTransparent()
    {
        _transparency = TARGET_TRANSPARANCY;
    }


    #region Mono Methods
    public void Start()
    {
        // Test for renderer; if no renderer then remove self
        if (renderer == null)
        {
            Destroy(this);
            return;
        }

        // renderer.materials gives this renderer its own material instances, so shader and alpha
        // changes do not touch the shared materials.
        _materials = renderer.materials;
        foreach (var material in _materials)
        {
            // Shaders are saved in material order so Update can restore them by index.
            _shaders.Add(material.shader);
            // Only materials with a _Color property save a color, so _colors can hold fewer
            // entries than _materials.
            if(material.HasProperty("_Color"))
                _colors.Add(material.color);
            material.shader = ReplacementShader ?? Shader.Find("Transparent/Diffuse");
        }
    }

    public void Update()
    {        
        if (_transparency < 1)
        {
            foreach(var material in _materials)
            {

                // Skips destroyed materials and those already at the current alpha.
                if (!material || Mathf.Approximately(material.color.a, _transparency))
                    continue;


                var color = material.color;
                color.a = _transparency;
                material.color = color;
            }
        }
        else
        {
            // Restoring by index needs exactly one saved shader per material.
            if (_materials.Length != _shaders.Count)
            {
                Debug.LogError("Saved shader length does not match current material length!", this);
                return;
            }
            for (var i = 0; i < _shaders.Count; i++)
            {
                if (!_materials[i])
                    continue;
                _materials[i].shader = _shaders[i];
                if (_materials[i].HasProperty("_Color") && _colors.Count > i)
                    _materials[i].color = _colors[i];
            }

            Destroy(this);
        }


        // Alpha rises by 0.5 * dt / 0.5 = dt, so 1 per second; starting from 0 the object returns
        // to normal after about one second.
        _transparency += TARGET_TRANSPARANCY * Time.deltaTime / FALL_OFF;
    }
    #endregion
}
