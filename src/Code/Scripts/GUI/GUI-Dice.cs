/*
 * Shows an animated die roll each time Dice.D6Rolled fires, except while the current game is in
 * playback. Start hides the background and die texture and subscribes to the event, and OnDestroy
 * unsubscribes. Each roll runs the AnimateRoll coroutine, which tints the die for the local human
 * or an opponent and fades the view in. It spins the die onto the rolled face and plays start and
 * end sounds. It notifies the optional listeners through SendMessage, holds for StayTime, then
 * fades out and switches DiceCamera off.
 */
using System.Collections;
using UnityEngine;
using Fabric;

public class GUIDice : MonoBehaviour
{
    public Camera DiceCamera;
    public GameObject DiceObject;
    public UI2DSprite Background;
    public UITexture DiceTexture;
	public float MinRotationTime = 0.2f;
	public float MaxRotationTime = 1.0f;
	public float IrresistablePunchScale = 1.0f;
    public float FadeInTime;
    public float StayTime = 5.0f;
    public float FadeOutTime;
	public GameObject AnimationStartNotify;
	public string AnimationStartFunc;
	public GameObject AnimationEndNotify;
	public string AnimationEndFunc;
	public Renderer DieRenderer;
	public Texture2D PlayerDieTexture;
	public Texture2D EnemyAIDieTexture;

	private Coroutine _animateRollRoutine;

    public void Start()
    {
        Background.alpha = 0;
        DiceTexture.alpha = 0;
        Dice.D6Rolled += OnD6Rolled;
    }

    public void OnDestroy()
    {
        Dice.D6Rolled -= OnD6Rolled;
    }

    private void OnD6Rolled(int die)
    {
        if (GameInstance.Current == null || GameInstance.Current.State != GameState.Playback)
        {
			// A roll that arrives mid-animation restarts it. Without this stop, the older
			// coroutine would go on to fade out and disable DiceCamera during the new roll.
			if (_animateRollRoutine != null) 
			{
				StopCoroutine(_animateRollRoutine);
			}

			_animateRollRoutine = StartCoroutine(AnimateRoll(die));
		}
    }

    private IEnumerator AnimateRoll(int die)
    {
		if (AnimationStartNotify != null)
		{
			AnimationStartNotify.SendMessage(AnimationStartFunc, die);
		}

        Background.alpha = 0;
        DiceTexture.alpha = 0;

		// With no GameController, the player texture is used.
		if (GameController.Current == null || GameController.Current.CurrentPlayer.IsLocalHuman)
		{
			DieRenderer.material.mainTexture = PlayerDieTexture;
		}
		else
		{
			DieRenderer.material.mainTexture = EnemyAIDieTexture;
		}

        DiceCamera.enabled = true;

        TweenAlpha.Begin(DiceTexture.gameObject, FadeInTime, 1);
        TweenAlpha.Begin(Background.gameObject, FadeInTime, 1);

        // The spin outlasts the fade-in by a random extra time, for example FadeInTime 0.3 plus a
        // random 0.6 gives 0.9 seconds.
        float rotationDuration = FadeInTime + Random.Range(MinRotationTime, MaxRotationTime);
        // The added angles are whole turns (4, 6 and 8 turns of 360), so the die settles on the
        // same orientation as GetDiceRotation(die) but spins on the way.
        iTween.RotateTo(DiceObject, GUIUtil.GetDiceRotation(die) + new Vector3(1440, 2160, 2880), rotationDuration);
        string audioTrigger;
        // For example, a 6 triggers "sfx_dice_irresistable_start" now and
        // "sfx_dice_irresistable_end" once the spin has finished.
        switch (die)
        {
            case 1: 
                audioTrigger = "sfx_dice_failure";
                break;
            case 6:
                audioTrigger = "sfx_dice_irresistable";
                break;
            default: 
                audioTrigger = "sfx_dice_normal";
                break;
        }
        Audio.TriggerEvent(string.Format("{0}{1}", audioTrigger, "_start"));

        yield return new WaitForSeconds(rotationDuration);

        if (die == 6)
        {
			iTween.PunchScale(DiceTexture.gameObject, Vector3.one * IrresistablePunchScale, 1);
        }

        Audio.TriggerEvent(string.Format("{0}{1}", audioTrigger, "_end"));

		if (AnimationEndNotify != null)
		{
			AnimationEndNotify.SendMessage(AnimationEndFunc, die);
		}
		
        yield return new WaitForSeconds(StayTime);

        TweenAlpha.Begin(DiceTexture.gameObject, FadeOutTime, 0);
        TweenAlpha.Begin(Background.gameObject, FadeOutTime, 0);

        yield return new WaitForSeconds(FadeOutTime);
        yield return null;
        DiceCamera.enabled = false;
    }
}
