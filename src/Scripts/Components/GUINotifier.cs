/*
 * Shows one message banner that slides in from the top or bottom edge, stays for a while and
 * slides back out. The static Show loads and instantiates the prefab into Instance on first use,
 * sets the label, parks the container off-screen, activates the object and restarts ShowRoutine.
 * It first stops any running show or hide routine, so a new message cancels a pending auto-hide.
 * ShowRoutine waits one frame so the label is measured, sizes the container, tweens it into place
 * with iTween and, after stayTime, calls Hide, whose HideRoutine tweens it back out and
 * deactivates the object. Awake records the container's starting local position, and both routines
 * move relative to it.
 */
using System.Collections;
using UnityEngine;

public class GUINotifier : MonoBehaviour
{
    private const string RESOURCE_PATH = "Prefabs/GUI/GUI-Notifier";
    private const float STAY_TIME = 3.0f;
    private const int MAX_WIDTH = 800;
    private const int MIN_WIDTH = 100;
    private const int MAX_WIDTH_IPHONE = 900;
    private const int FONT_SIZE = 25;
    private const int FONT_SIZE_IPHONE = 30;

    [SerializeField]
    private UIWidget _container;
    [SerializeField]
    private UILabel _label;
    [SerializeField]
    private UI2DSprite _background;

    private Vector3 _containerPosition;
    private Vector3 _localPosition;
    private bool _alignTop;

    public static GUINotifier Instance { get; private set; }
    /// <summary>
    /// False both before the first Show and after HideRoutine has deactivated the object.
    /// </summary>
    public static bool IsVisible { get { return Instance != null && Instance.gameObject.activeInHierarchy; } }
    public static int MaxWidth { get { return Platforms.IsPhone ? MAX_WIDTH_IPHONE : MAX_WIDTH; } }
    public static int FontSize { get { return Platforms.IsPhone ? FONT_SIZE_IPHONE : FONT_SIZE; } }
    /// <summary>
    /// The getter returns -1 as a marker when there is no instance or background. The setter does
    /// nothing in that case and otherwise clamps alpha, so 1.5 becomes 1.
    /// </summary>
    public static float BackgroundOpacity
    {
        get
        {
            if (Instance == null || Instance._background == null)
            {
                return -1.0f;
            }

            return Instance._background.color.a;
        }
        set
        {
            if (Instance == null || Instance._background == null)
            {
                return;
            }

            var color = Instance._background.color;
            color.a = Mathf.Clamp01(value);
            Instance._background.color = color;
        }
    }

    public static void Show(string message, bool alignTop = true)
    {
        Show(message, STAY_TIME, alignTop);
    }

    public static void Show(string message, float stayTime, bool alignTop = true)
    {
        if (Instance == null)
        {
            var prefab = Resources.Load(RESOURCE_PATH, typeof(GUINotifier));
            if (prefab == null)
            {
                Debug.LogError("Missing prefab for GUINotifier!");
                return;
            }

            // Created once; Awake's DontDestroyOnLoad keeps it across scene loads, so later calls
            // reuse it.
            Instance = Instantiate(prefab) as GUINotifier;
            if (Instance == null)
            {
                Debug.LogError("Failed instantiating GUINotifier!");
                return;
            }
        }

        // Wrap width is 60 less than the cap, matching the 60 of padding ShowRoutine adds to the
        // container width.
        Instance._label.width = MaxWidth - 60;
        Instance._label.text = message;
        Instance._label.MakePixelPerfect();
        Instance._alignTop = alignTop;
        // Parks the container far outside the view for the frame before ShowRoutine sizes and
        // places it.
        Instance._container.transform.localPosition = alignTop ? new Vector3(0, 10000, 0) : new Vector3(0, -1000, 0);
        Instance.SetGameObjectActive(true);

        Instance.StopAllCoroutines();
        Instance.StartCoroutine(Instance.ShowRoutine(stayTime));
    }

    public static void ShowPersistent(string message, bool alignTop = true)
    {
        Show(message, 0.0f, alignTop);
    }

    public static void Hide()
    {
        if (!IsVisible)
        {
            return;
        }

        Instance.StopAllCoroutines();
        Instance.StartCoroutine(Instance.HideRoutine());
    }

    private IEnumerator ShowRoutine(float stayTime)
    {
        // Wait one frame for label to calculate size
        yield return null;

        // Height is the label height plus one font size. Width is the printed width plus 60,
        // clamped to MIN_WIDTH..MaxWidth: 500 gives 560, 20 gives 100, and 1000 gives 800 off
        // phones.
        _container.height = (int)_label.height + FontSize;
        _container.width = Mathf.Max(MIN_WIDTH, Mathf.Min(MaxWidth, (int)_label.printedSize.x + 60));

        if (_alignTop)
        {
            // Starts one container height above the resting position and slides down to
            // _localPosition.
            _container.transform.localPosition = _localPosition + new Vector3(0, _container.height);
            _containerPosition = _localPosition;
        }
        else
        {
            // Scaling by Vector3.down negates y and zeroes x and z, mirroring the rest point to
            // the bottom. For (0, 300, 0) and height 80, it starts at y -380 and rests at -220.
            Vector3 position = Vector3.Scale(_localPosition, Vector3.down);
            _container.transform.localPosition = position + new Vector3(0, -_container.height);
            _containerPosition = position + new Vector3(0, _container.height);
        }

        var args = new Hashtable();
        args["position"] = _containerPosition;
        args["isLocal"] = true;
        args["time"] = 0.25f;
        args["easetype"] = iTween.EaseType.easeInQuad;
        iTween.MoveTo(_container.gameObject, args);

        // Matches the 0.25 s tween so the stay time counts from arrival.
        yield return new WaitForSeconds(0.25f);

        // A stayTime of zero or less skips the auto-hide, so the banner stays until Hide is
        // called.
        if (stayTime > 0.0f)
        {
            yield return new WaitForSeconds(stayTime);

            Hide();
        }
    }

    private IEnumerator HideRoutine()
    {
        // Targets one container height past the resting point, back toward the edge it came in
        // from.
        var position = _alignTop ? _containerPosition + new Vector3(0, _container.height) : _containerPosition + new Vector3(0, -_container.height);

        var args = new Hashtable();
        args["position"] = position;
        args["isLocal"] = true;
        args["time"] = 0.5f;
        args["easetype"] = iTween.EaseType.easeOutQuad;
        iTween.MoveTo(_container.gameObject, args);

        yield return new WaitForSeconds(0.5f);

        gameObject.SetActive(false);
        // Restores the default width and position for the next Show.
        _container.width = MaxWidth;
        _container.transform.localPosition = _localPosition;
    }

    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
        // Both stored positions start from the prefab's container position; ShowRoutine overwrites
        // _containerPosition with the resting point.
        _containerPosition = _container.transform.localPosition;
        _label.fontSize = FontSize;
        _localPosition = _container.transform.localPosition;
    }
}
