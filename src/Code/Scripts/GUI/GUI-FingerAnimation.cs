using System.Collections;
using UnityEngine;
using Mathf = UnityEngine.Mathf;

/// <summary>
/// This Unity component will automatically animate a finger over whatever you choose.
/// </summary>
public class GUIFingerAnimation : MonoBehaviour
{
    private const string RESOURCE_PATH = "Prefabs/GUI/GUI-FingerAnimation";

    [SerializeField]
    private Camera _camera;

    [SerializeField]
    private GameObject _fingerObject;

    [SerializeField]
    private UISpriteAnimation _fingerAnimation;

    [SerializeField]
    private UI2DSprite _fingerTouchSprite;

    [SerializeField]
    private float _movementTime = 0.45f;

    [SerializeField]
    private float _minumumMovementSpeed = 500.0f;

    [SerializeField]
    private float _defaultRepeatTime = 3.0f;

    /// <summary>
    /// Created lazily from the Resources prefab by Instance.
    /// </summary>
    private static GUIFingerAnimation _instance;

    private float _fingerAnimationXPos;
    
    private float _fingerAnimationRotation;

    private Component _target;
    private Vector3 _offset;
    private Space _offsetSpace;
    private float _movementSpeed;

    #region PublicProperties
    /// <summary>
    /// The current object thath the GUI animation is paused on.
    /// </summary>
    public Component Target
    {
        get
        {
            return _target;
        }
    }
    #endregion

    #region PublicStatic
    /// <summary>
    /// Get the GUIFingerAnimation instance. If there isn't already one, it will be instantiated here.
    /// </summary>
    public static GUIFingerAnimation Instance
    {
        get
        {
            // A destroyed instance compares equal to null in Unity, so a new one is loaded from
            // the prefab here.
            if (_instance == null)
            {
                var prefab = Resources.Load(RESOURCE_PATH, typeof(GUIFingerAnimation));

                if (prefab == null)
                {
                    Debug.LogError("Missing prefab for GUIFingerAnimation!");
                    return null;
                }

                _instance = Instantiate(prefab) as GUIFingerAnimation;
                if (_instance == null)
                {
                    Debug.LogError("Failed instantiating GUIFingerAnimation!");
                    return null;
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Is GUI Finger Animation currently visible
    /// </summary>
    public static bool IsVisible
    {
        get
        {
            // Unlike Instance, this never creates the component.
            return _instance != null && _instance.gameObject.activeInHierarchy && _instance._fingerObject.activeInHierarchy;
        }
    }

    /// <summary>
    /// Tap on a component.
    /// </summary>
    /// <param name="obj">The component over which the animation should appear.</param>
    /// <param name="repeatTime">Time to wait before repeating the tap animation. If zero the default value is used.</param>
    public static void Tap(Component obj, float repeatTime = 0, bool flipped = false)
    {
        Tap(obj, Vector3.zero, repeatTime, Space.Self, flipped);
    }

    /// <summary>
    /// Tap on a component.
    /// </summary>
    /// <param name="obj">The component over which the animation should appear.</param>
    /// <param name="offset">The offset in either world or local space, depending on the offsetSpace parameter.</param>
    /// <param name="repeatTime">Time to wait before repeating the tap animation. If zero the default value is used.</param>
    /// <param name="offsetSpace">Space which the offset refers to (default is local space)</param>
    public static void Tap(Component obj, Vector3 offset, float repeatTime = 0, Space offsetSpace = Space.Self, bool flipped = false)
    {
        Instance.SetGameObjectActive(true);
        Instance.PlayTapAnimation(obj, offset, repeatTime, offsetSpace, flipped);
    }

    /// <summary>
    /// Long Press animation on a component.
    /// </summary>
    /// <param name="obj">The component over which the animation should appear.</param>
    /// <param name="repeatTime">Time to wait before repeating the tap animation. If zero the default value is used.</param>
    public static void LongPress(Component obj, float repeatTime = 0, bool flipped = false)
    {
        LongPress(obj, Vector3.zero, repeatTime, Space.Self, flipped);
    }

    /// <summary>
    /// Long Press animation on a component.
    /// </summary>
    /// <param name="obj">The component over which the animation should appear.</param>
    /// <param name="offset">The offset in either world or local space, depending on the offsetSpace parameter.</param>
    /// <param name="repeatTime">Time to wait before repeating the tap animation. If zero the default value is used.</param>
    /// <param name="offsetSpace">Space which the offset refers to (default is local space)</param>
    public static void LongPress(Component obj, Vector3 offset, float repeatTime = 0, Space offsetSpace = Space.Self, bool flipped = false)
    {
        Instance.SetGameObjectActive(true);
        Instance.PlayLongPressAnimation(obj, offset, repeatTime, offsetSpace, flipped);
    }

    /// <summary>
    /// Hide the animation (in case it's currently playing);
    /// </summary>
    public static void Hide()
    {
        // Goes through Instance, so calling Hide with no existing instance loads and instantiates
        // the prefab.
        Instance.HideFingerObject();
    }
    #endregion

    #region PrivateNonStatic
    private void PlayTapAnimation(Component obj, Vector3 offset, float repeatTime = 0, Space offsetSpace = Space.Self, bool flipped = false)
    {
        _target = obj;
        _offset = offset;
        _offsetSpace = offsetSpace;

        // The finger starts at its parent's origin. GetMovementSpeed measures the distance from
        // that same origin.
        _fingerObject.transform.localPosition = Vector3.zero;

        _movementSpeed = GetMovementSpeed();

        SetFingerFlipped(flipped);
        PlayTapAnimation(count: 1, repeatTime: repeatTime);
    }

    private void PlayTapAnimation(int count = 1, float repeatTime = 0)
    {
        // Stopping all coroutines also cancels the self-restarting repeat chains, so only one tap
        // or long-press loop runs at a time.
        StopAllCoroutines();
        StartCoroutine(TapAnimationRoutine(count, repeatTime));
    }

    private IEnumerator TapAnimationRoutine(int count, float repeatTime, bool isRepeat = false)
    {
        yield return null;

        ShowFingerObject();
        _fingerAnimation.ResetToBeginning();

        // On the first run the animation is held for _movementTime while the finger travels.
        // Repeats tap at once.
        if (!isRepeat)
        {
            _fingerAnimation.Pause();
            yield return new WaitForSeconds(_movementTime);
            _fingerAnimation.Play();
        }

        // t is one animation frame. Example: at 10 fps, t is 0.1 s, and the touch sprite grows
        // from 0.1 to full scale and fades to 0.4 over 0.2 s, starting 0.1 s in.
        float t = (1f / _fingerAnimation.framesPerSecond);

        TweenAlpha tween = TweenAlpha.Begin(_fingerTouchSprite.gameObject, t * 2, 0.4f);
        tween.delay = t;
        tween.method = UITweener.Method.EaseInOut;

        _fingerTouchSprite.transform.localScale = Vector3.one * 0.1f;
        TweenScale scale = TweenScale.Begin(_fingerTouchSprite.gameObject, t * 2, Vector3.one);
        scale.delay = t;
        scale.method = UITweener.Method.EaseInOut;

        while(_fingerAnimation.isPlaying)
        {
            yield return null;
        }

        // For count > 1 the next tap starts at once as a separate coroutine. This one still goes
        // on to the wait and repeat below.
        if (count > 1)
        {
            StartCoroutine(TapAnimationRoutine(count - 1, repeatTime: 0, isRepeat: true));
        }
        else
        {
            HideFingerTouch();
        }
        
        // wait for a while before animation is repeated
        repeatTime = repeatTime > 0 ? repeatTime : _defaultRepeatTime;
        yield return new WaitForSeconds(repeatTime);

        // repeat
        StartCoroutine(TapAnimationRoutine(count, repeatTime, isRepeat: true));
    }

    private void PlayLongPressAnimation(Component obj, Vector3 offset, float repeatTime = 0, Space offsetSpace = Space.Self, bool flipped = false)
    {
        _target = obj;
        _offset = offset;
        _offsetSpace = offsetSpace;

        _fingerObject.transform.localPosition = Vector3.zero;

        _movementSpeed = GetMovementSpeed();

        SetFingerFlipped(flipped);
        PlayLongPressAnimation(repeatTime);
    }

    private void PlayLongPressAnimation(float repeatTime = 0)
    {
        StopAllCoroutines();
        StartCoroutine(LongPressAnimationRoutine(repeatTime));
    }

    /// <summary>
    /// Holds "tap01", switches to "tap02" for 3 s, then goes back. With the default 3 s repeat,
    /// each repeat cycle lasts 0.5 + 3 + 3 = 6.5 s. The first cycle also adds _movementTime.
    /// </summary>
    private IEnumerator LongPressAnimationRoutine(float repeatTime, bool isRepeat = false)
    {
        ShowFingerObject();
        _fingerAnimation.Pause();
        _fingerAnimation.GetComponent<UISprite>().spriteName = "tap01";

        if (!isRepeat)
        {
            yield return new WaitForSeconds(_movementTime);
        }

        yield return new WaitForSeconds(0.5f);

        _fingerAnimation.GetComponent<UISprite>().spriteName = "tap02";
        yield return new WaitForSeconds(3f);

        _fingerAnimation.GetComponent<UISprite>().spriteName = "tap01";

        // wait for a while before animation is repeated
        repeatTime = repeatTime > 0 ? repeatTime : _defaultRepeatTime;
        yield return new WaitForSeconds(repeatTime);

        // repeat
        StartCoroutine(LongPressAnimationRoutine(repeatTime, isRepeat: true));
    }

    private void ShowFingerObject()
    {
        _fingerObject.SetActive(true);
        HideFingerTouch();
    }

    private void HideFingerObject()
    {
        var fingerPositionTween = _fingerObject.GetComponent<TweenPosition>();
        if (fingerPositionTween != null)
        {
            fingerPositionTween.enabled = false;
        }
        StopAllCoroutines();

        _fingerAnimation.Pause();
        HideFingerTouch();

        _fingerObject.SetActive(false);
    }

    private void HideFingerTouch()
    {
        var tween = _fingerTouchSprite.GetComponent<TweenAlpha>();
        if (tween != null)
        {
            tween.enabled = false;
        }

        _fingerTouchSprite.alpha = 0;
    }

    /// <summary>
    /// Returns a point in the finger parent's local space. It returns zero when no camera is found,
    /// which leaves the finger at the parent origin.
    /// </summary>
    private Vector3 GetFingerPosition(Component component, Vector3 offset, Space offsetSpace = Space.Self)
    {
        Camera cam = null;

        // The camera that renders the target is taken from the UICamera under the target's root,
        // with Camera.main as the fallback.
        UICamera uiCam = component.transform.root.GetComponentInChildren<UICamera>();

        if (uiCam != null)
        {
            cam = uiCam.GetComponent<Camera>();
        }
        else
        {
            cam = Camera.main;
        }

        if (cam == null)
        {
            return Vector3.zero;
        }

        // we need to transform the position of the target World => Screen => NGUIviewport
        Vector3 v = (offsetSpace == Space.Self) ? component.transform.TransformPoint(offset) : component.transform.position + offset;
        v = cam.WorldToViewportPoint(v);
        v = _camera.ViewportToWorldPoint(v);
        // Depth relative to the source camera has no meaning for _camera, so the world z is
        // flattened to 0.
        v.z = 0;

        // translate the world coordinates to the parents space since our finger can be used as a child of a gameobject
        v = _fingerObject.transform.parent.InverseTransformPoint(v);

        return v;
    }

    /// <summary>
    /// Mirrors the x position and z rotation captured in Awake. Because it starts from the stored
    /// values, repeated calls never accumulate.
    /// </summary>
    private void SetFingerFlipped(bool flipped)
    {
        // flip
        var pos = _fingerAnimation.transform.localPosition;
        pos.x = flipped ? -_fingerAnimationXPos : _fingerAnimationXPos;
        _fingerAnimation.transform.localPosition = pos;

        // rotate
        var eulerAngles = _fingerAnimation.transform.localEulerAngles;
        eulerAngles.z = flipped ? -_fingerAnimationRotation : _fingerAnimationRotation;
        _fingerAnimation.transform.localRotation = Quaternion.Euler(eulerAngles);
        _fingerAnimation.GetComponent<UISprite>().flip = flipped ? UISprite.Flip.Horizontally : UISprite.Flip.Nothing;
    }

    private float GetMovementSpeed()
    {
        Vector3 position = GetFingerPosition(_target, _offset, _offsetSpace);

        float distance = Vector3.Distance(Vector3.zero, position);
        float movementSpeed = distance / _movementTime;

        // Example: a distance of 180 at 0.45 s gives 400, which is raised to the 500 minimum. A
        // distance of 450 gives 1000, so the finger arrives in 0.45 s.
        return Mathf.Max(movementSpeed, _minumumMovementSpeed);
    }
    #endregion

    #region UnityMethods
    public void Awake()
    {
        // Captures the unflipped pose once, as the reference for SetFingerFlipped.
        _fingerAnimationXPos = _fingerAnimation.transform.localPosition.x;
        _fingerAnimationRotation = _fingerAnimation.transform.localEulerAngles.z;
    }

    public void LateUpdate()
    {
        // animate finger towards target
        if (_target != null)
        {
            Vector3 position = GetFingerPosition(_target, _offset, _offsetSpace);
           // The target is followed every frame, so the finger tracks a moving target at the fixed
           // speed chosen when the animation began.
           _fingerObject.transform.localPosition = Vector3.MoveTowards(_fingerObject.transform.localPosition, position, _movementSpeed * Time.deltaTime);
        }
    }
    #endregion
}
