/*
 * Plays a credits sequence of slides, one at a time. Show loads the prefab once, restarts at slide
 * 0 and starts a timer coroutine. Both the coroutine and the next button advance through SetSlide,
 * and moving past the last slide closes the credits and raises Closed.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The credits: slides shown one after the other (on a timer or BTN_Next); Closed is raised when they end or the
/// player closes them.
/// </summary>
public class GUICredits : MonoBehaviour
{
    private const string RESOURCE_PATH = "Prefabs/GUI/GUI-Credits";

    public static event Action<GUICredits> Closed;

    [SerializeField]
    private GameObject[] _slides = new GameObject[0];
    [SerializeField]
    private float _slideTime = 5f;

    private static GUICredits _instance;

    /// <summary>
    /// Index of the slide shown; equals NumberOfSlides once every slide has been shown.
    /// </summary>
    public int CurrentSlide { get; private set; }

    public int NumberOfSlides { get { return _slides.Length; } }

    public static void Show()
    {
        if (_instance == null)
        {
            var prefab = Resources.Load(RESOURCE_PATH, typeof(GUICredits));
            if (prefab == null)
            {
                Debug.LogError("Missing prefab for GUICredits!");
                return;
            }

            _instance = Instantiate(prefab) as GUICredits;
            if (_instance == null)
            {
                Debug.LogError("Failed instantiating GUICredits!");
                return;
            }
        }

        _instance.gameObject.SetActive(true);
        _instance.SetSlide(0);
        // Stops a timer left running by an earlier Show, so only one loop advances the slides.
        _instance.StopAllCoroutines();
        _instance.StartCoroutine(_instance.PlayRoutine());
    }

    private IEnumerator PlayRoutine()
    {
        while (CurrentSlide < NumberOfSlides)
        {
            int slide = CurrentSlide;
            yield return new WaitForSeconds(_slideTime);
            // Advances only if no button press changed the slide during the wait. With a 5 second
            // slide time and Next pressed at 2 seconds, the wait ends at 5 without advancing. The
            // new slide then gets its own full 5 second wait, so it shows for 8 seconds in total.
            if (slide == CurrentSlide)
                BTN_Next();
        }
    }

    private void SetSlide(int slide)
    {
        CurrentSlide = slide;
        for (int i = 0; i < _slides.Length; i++)
        {
            if (_slides[i] != null)
                _slides[i].SetActive(i == slide);
        }
    }

    #region NGUI Buttons

    public void BTN_Next()
    {
        SetSlide(CurrentSlide + 1);
        if (CurrentSlide >= NumberOfSlides)
            BTN_Close();
    }

    public void BTN_Close()
    {
        StopAllCoroutines();
        gameObject.SetActive(false);

        if (Closed != null)
            Closed(this);
    }

    #endregion
}
