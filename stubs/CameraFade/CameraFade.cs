// Stand-in for CameraFade (free Unity script): fades a full-screen colour overlay in or out over time, then calls back.
using System;
using UnityEngine;

public class CameraFade : MonoBehaviour
{
    private static CameraFade _instance;

    /// <summary>The overlay now on the screen (alpha 0: nothing shown).</summary>
    public Color CurrentColor = new Color(0f, 0f, 0f, 0f);

    private Color _from, _to;
    private float _duration, _delay, _elapsed;
    private Action _onFinish;
    private bool _fading;

    public static CameraFade Instance
    {
        get
        {
            if (_instance == null)
                _instance = new GameObject("CameraFade").AddComponent<CameraFade>();
            return _instance;
        }
    }

    public static void StartAlphaFade(Color color, bool isFadeIn, float fadeDuration, float fadeDelay)
    {
        StartAlphaFade(color, isFadeIn, fadeDuration, fadeDelay, null);
    }

    /// <summary>Fade in: from the colour to clear; fade out: from clear to the colour. OnFadeFinish is called at the end.</summary>
    public static void StartAlphaFade(Color color, bool isFadeIn, float fadeDuration, float fadeDelay, Action OnFadeFinish)
    {
        var fade = Instance;
        Color opaque = new Color(color.r, color.g, color.b, 1f);
        Color clear = new Color(color.r, color.g, color.b, 0f);
        fade._from = isFadeIn ? opaque : clear;
        fade._to = isFadeIn ? clear : opaque;
        fade.CurrentColor = fade._from;
        fade._duration = fadeDuration;
        fade._delay = fadeDelay;
        fade._elapsed = 0f;
        fade._onFinish = OnFadeFinish;
        fade._fading = true;
    }

    private void Update()
    {
        if (!_fading)
            return;
        if (_delay > 0f)
        {
            _delay -= Time.deltaTime;
            return;
        }
        _elapsed += Time.deltaTime;
        float t = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
        CurrentColor = Color.Lerp(_from, _to, t);
        if (t < 1f)
            return;
        _fading = false;
        var onFinish = _onFinish;
        _onFinish = null;
        if (onFinish != null)
            onFinish();
    }
}
