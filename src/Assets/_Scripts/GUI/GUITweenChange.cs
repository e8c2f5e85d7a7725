/*
 * Swaps one GameObject for another with scale animations. The outgoing object grows to twice its
 * size, is reset and is optionally deactivated; then the incoming object is activated and
 * punch-scaled. Go cancels any running swap before starting a new one.
 */
using System.Collections;
using UnityEngine;

public class GUITweenChange : MonoBehaviour
{
    public const float TweenTime = 1f;
    public const float Scale = 2f;
    public const float ShakeAmount = 0f;

    private Coroutine _routine;

    public void Go(GameObject mainObject, GameObject other = null, bool disableOther = true)
    {
        // Coroutines cannot start on an inactive component, so the end state is applied at once
        // without animation.
        if (!isActiveAndEnabled)
        {
            if (other != null)
            {
                other.transform.localScale = Vector3.one;
                other.SetActive(!disableOther);
            }

            mainObject.transform.localScale = Vector3.one;
            mainObject.SetActive(true);
            return;
        }

        if (_routine != null)
        {
            StopCoroutine(_routine);
        }
        _routine = StartCoroutine(DoGo(mainObject, other, disableOther));
    }

    private IEnumerator DoGo(GameObject mainObject, GameObject other, bool disableOther)
    {
        if (other != null)
        {
            var tween = TweenScale.Begin(other, TweenTime, Vector3.one * Scale);
            iTween.PunchPosition(other, Vector3.one * ShakeAmount, TweenTime);

            yield return new WaitForSeconds(TweenTime);
            yield return null;

            // The tween is removed before the scale is reset to one, so it cannot set the scale
            // again.
            Destroy(tween);
            yield return null;

            other.transform.localScale = Vector3.one;
            other.SetActive(!disableOther);

            mainObject.SetActive(true);

            iTween.PunchScale(mainObject, Vector3.one * Scale, TweenTime);
        }
        else
        {
            mainObject.SetActive(true);
            iTween.PunchScale(mainObject, Vector3.one * Scale, TweenTime);
        }
        
        yield return new WaitForSeconds(TweenTime);
        yield return null;

        // The punch may end away from the rest size, so the scale is forced back to one.
        mainObject.transform.localScale = Vector3.one;
    }
}
