// Stand-in for iTween (free tweening plug-in): each tween is an iTween component on its target, run in Update in simulated time.
using System;
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;

public class iTween : MonoBehaviour
{
    /// <summary>
    /// Only five of iTween's ease types exist in this stub.
    /// </summary>
    public enum EaseType { linear, easeInQuad, easeOutQuad, easeInOutSine, easeOutExpo }

    /// <summary>Used by the game's own tweens (TweenMaterialProperty); no caller hands a loop type to iTween, so every tween here runs once.</summary>
    public enum LoopType { none, loop, pingPong }

    private string _kind;
    private Hashtable _args;
    private float _time, _delay, _elapsed, _lastRealTime;
    private bool _begun, _stopped, _isLocal, _ignoreTimeScale;
    private EaseType _ease;
    private object _from, _to;

    #region Static API

    public static Hashtable Hash(params object[] args)
    {
        var hash = new Hashtable(args.Length / 2);
        if (args.Length % 2 != 0)
        {
            Debug.LogError("iTween.Hash: needs pairs of name and value");
            return hash;
        }
        for (int i = 0; i < args.Length; i += 2)
            hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, "moveto", args); }
    public static void RotateTo(GameObject target, Vector3 rotation, float time) { RotateTo(target, Hash("rotation", rotation, "time", time)); }
    public static void RotateTo(GameObject target, Hashtable args) { Launch(target, "rotateto", args); }
    public static void ScaleTo(GameObject target, Vector3 scale, float time) { Launch(target, "scaleto", Hash("scale", scale, "time", time)); }
    public static void PunchPosition(GameObject target, Vector3 amount, float time) { Launch(target, "punchposition", Hash("amount", amount, "time", time)); }
    public static void PunchScale(GameObject target, Vector3 amount, float time) { PunchScale(target, Hash("amount", amount, "time", time)); }
    public static void PunchScale(GameObject target, Hashtable args) { Launch(target, "punchscale", args); }
    public static void ShakePosition(GameObject target, Hashtable args) { Launch(target, "shakeposition", args); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, "valueto", args); }

    /// <summary>Stops every running tween of the given type ("MoveTo", "move", ...) in the scene.</summary>
    public static void Stop(string type)
    {
        type = type.ToLowerInvariant();
        foreach (var tween in FindObjectsOfType<iTween>())
        {
            if (tween._kind != null && tween._kind.StartsWith(type))
                tween.Halt();
        }
    }

    private static void Launch(GameObject target, string kind, Hashtable args)
    {
        if (target == null)
            return;
        // A new tween of a kind replaces the one running on the same object (values may run side by side).
        if (kind != "valueto")
        {
            foreach (var old in target.GetComponents<iTween>())
            {
                if (old._kind == kind)
                    old.Halt();
            }
        }
        var tween = target.AddComponent<iTween>();
        tween.Setup(kind, args);
    }

    #endregion

    #region Tween

    private void Setup(string kind, Hashtable args)
    {
        _kind = kind;
        _args = new Hashtable(args, StringComparer.OrdinalIgnoreCase);
        _time = Number("time", 1f);
        _delay = Number("delay", 0f);
        _isLocal = _args["islocal"] is bool local && local;
        _ignoreTimeScale = _args["ignoretimescale"] is bool ignore && ignore;
        // iTween also takes the ease type as a string such as "linear", but this stub ignores a
        // string and uses easeOutExpo.
        _ease = _args["easetype"] is EaseType ease ? ease : EaseType.easeOutExpo;
        _lastRealTime = Time.realtimeSinceStartup;
    }

    private float Number(string key, float fallback)
    {
        var value = _args[key];
        return value == null ? fallback : Convert.ToSingle(value);
    }

    private void Update()
    {
        if (_stopped)
            return;
        if (_args == null)
        {
            Halt();
            return;
        }
        float now = Time.realtimeSinceStartup;
        float dt = _ignoreTimeScale ? now - _lastRealTime : Time.deltaTime;
        _lastRealTime = now;

        if (_delay > 0f)
        {
            _delay -= dt;
            if (_delay > 0f)
                return;
            dt = -_delay;
        }
        if (!_begun)
            Begin();

        _elapsed += dt;
        float t = _time > 0f ? Mathf.Clamp01(_elapsed / _time) : 1f;
        Apply(t);
        // iTween passes "onupdateparams" to the callback for kinds other than ValueTo, but this
        // stub passes null for them.
        Message("onupdate", _kind == "valueto" ? Value(t) : null);
        if (t < 1f)
            return;

        // iTween passes "oncompleteparams" to this callback, but this stub always passes null and
        // never sends an "onstart" callback.
        Message("oncomplete", null);
        if (_stopped)
            return;
        _stopped = true;
        Destroy(this);
    }

    /// <summary>Reads the start value when the tween really starts (after its delay) and the time from "speed".</summary>
    private void Begin()
    {
        _begun = true;
        var tr = transform;
        switch (_kind)
        {
            case "moveto":
                _from = _isLocal ? tr.localPosition : tr.position;
                // Only a Vector3 "position" is read here, while iTween also accepts a Transform
                // for it and separate "x", "y" and "z" keys.
                _to = (Vector3)_args["position"];
                break;
            case "rotateto":
                Vector3 start = _isLocal ? tr.localEulerAngles : tr.eulerAngles;
                Vector3 end = (Vector3)_args["rotation"];
                // Turn the short way round on each axis.
                _from = end - new Vector3(Turn(start.x, end.x), Turn(start.y, end.y), Turn(start.z, end.z));
                _to = end;
                break;
            case "scaleto":
                _from = tr.localScale;
                _to = (Vector3)_args["scale"];
                break;
            case "punchposition":
            case "shakeposition":
                _from = _to = tr.localPosition;
                break;
            case "punchscale":
                _from = _to = tr.localScale;
                break;
            default:
                _from = _args["from"];
                _to = _args["to"];
                break;
        }
        if (_args["speed"] != null && _from is Vector3 a && _to is Vector3 b)
        {
            float speed = Number("speed", 1f);
            _time = speed > 0f ? Vector3.Distance(a, b) / speed : 0f;
        }
    }

    private static float Turn(float from, float to)
    {
        float d = (to - from) % 360f;
        if (d > 180f) d -= 360f;
        if (d < -180f) d += 360f;
        return d;
    }

    private void Apply(float t)
    {
        var tr = transform;
        switch (_kind)
        {
            case "moveto":
                if (_isLocal) tr.localPosition = Lerp(t); else tr.position = Lerp(t);
                break;
            case "rotateto":
                if (_isLocal) tr.localEulerAngles = Lerp(t); else tr.eulerAngles = Lerp(t);
                break;
            case "scaleto":
                tr.localScale = Lerp(t);
                break;
            case "punchposition":
                tr.localPosition = (Vector3)_to + Amount() * Punch(t);
                break;
            case "punchscale":
                tr.localScale = (Vector3)_to + Amount() * Punch(t);
                break;
            case "shakeposition":
                Vector3 amount = Amount() * (1f - t);
                tr.localPosition = (Vector3)_to + new Vector3(Random.Range(-amount.x, amount.x), Random.Range(-amount.y, amount.y), Random.Range(-amount.z, amount.z));
                break;
        }
    }

    private Vector3 Amount() { return (Vector3)_args["amount"]; }

    /// <summary>A punch swings out and back twice, dying away to nothing at the end.</summary>
    private static float Punch(float t) { return t >= 1f ? 0f : Mathf.Sin(t * Mathf.PI * 4f) * (1f - t); }

    private Vector3 Lerp(float t) { return t >= 1f ? (Vector3)_to : Vector3.Lerp((Vector3)_from, (Vector3)_to, Ease(t)); }

    /// <summary>The value of a ValueTo tween at t, of the type of its "from" value.</summary>
    private object Value(float t)
    {
        if (t >= 1f)
            return _to;
        float e = Ease(t);
        switch (_from)
        {
            case Vector3 v: return Vector3.Lerp(v, (Vector3)_to, e);
            case Color c: return Color.Lerp(c, (Color)_to, e);
            case int i: return Mathf.RoundToInt(Mathf.Lerp(i, Convert.ToSingle(_to), e));
            // iTween's ValueTo also tweens Vector2 and Rect values, but no case above matches
            // them, so they reach this float conversion.
            default: return Mathf.Lerp(Convert.ToSingle(_from), Convert.ToSingle(_to), e);
        }
    }

    private float Ease(float t)
    {
        switch (_ease)
        {
            case EaseType.easeInQuad: return t * t;
            case EaseType.easeOutQuad: return 1f - (1f - t) * (1f - t);
            case EaseType.easeInOutSine: return 0.5f - 0.5f * Mathf.Cos(Mathf.PI * t);
            case EaseType.easeOutExpo: return 1f - Mathf.Pow(2f, -10f * t);
            default: return t;
        }
    }

    /// <summary>Calls a callback ("onupdate"/"oncomplete") on its target, by default the tweened object.</summary>
    private void Message(string key, object value)
    {
        var method = _args[key] as string;
        if (string.IsNullOrEmpty(method))
            return;
        var target = _args[key + "target"] as GameObject;
        if (target == null)
            target = gameObject;
        target.SendMessage(method, value, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>Ends the tween where it is; a punch or shake goes back to where it started.</summary>
    private void Halt()
    {
        if (_stopped)
            return;
        _stopped = true;
        if (_begun && (_kind == "punchposition" || _kind == "shakeposition"))
            transform.localPosition = (Vector3)_to;
        else if (_begun && _kind == "punchscale")
            transform.localScale = (Vector3)_to;
        Destroy(this);
    }

    #endregion
}
