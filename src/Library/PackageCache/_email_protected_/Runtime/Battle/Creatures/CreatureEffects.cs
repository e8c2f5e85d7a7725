/*
 * Plays shader-driven visual effects on a creature through a SwapShader component, which is
 * fetched or added the first time it is needed. Most effects are coroutines that set a shader on
 * Swap, enable it, animate one float property over a duration, and optionally disable it again.
 * Start finds the CreatureInstance above this object and subscribes to its modifier-change and
 * death events; OnDestroy removes those handlers. The _isRunning flag acts as a simple lock: the
 * teleport and stone routines wait for it to clear and then hold it, while RunRoutine ignores it.
 */
using System.Collections;

using UnityEngine;

/// <summary>
/// Handles the visual effects associated with the CreatureInstance that this script is attached to.
/// The effects are ussually triggered by an animation event or a call to PlayUtility
/// </summary>
public class CreatureEffects : MonoBehaviour
{
	#region Inspector

	public Shader GhostShader;

	public Shader DissolveShader;
	public Texture2D DissolveTexture;

	public Shader StoneShader;
	public Texture2D StoneTexture;
	public Texture2D DirtTexture;
	public Texture2D GoldTexture;

	public Color HologramColor = Color.white;
	public Shader HologramShader;

	public GameObject WeaponEffect;

	#endregion

	#region Fields

	/// <summary>
	/// Set in Start and left null when there is no CreatureInstance in the parents; several effects
	/// check for that.
	/// </summary>
	CreatureInstance _creature;
	/// <summary>
	/// True while TeleportRoutine or TurnIntoStoneRoutine is running; WaitForTurn polls it.
	/// </summary>
	private bool _isRunning;
	SwapShader _swap;

	#endregion

	#region Properties
	/// <summary>
	/// Looks the component up or adds it on first access, then caches it.
	/// </summary>
	public SwapShader Swap { get { return _swap ?? (_swap = this.GetOrAddComponent<SwapShader>()); } }

	public bool IsRunning
	{
		get
		{
			return _isRunning;
		}
	}

	#endregion

	#region Effects Methods

	/// <summary>
	/// This performs the Binding Effect animation
	/// </summary>
	public IEnumerator BindingEffect()
	{
		if(_creature == null)
			yield break;
		// Waits until the creature animator's bind animation coroutine, started with 0.5, has
		// finished.
		yield return StartCoroutine(_creature.Animator.PlayBindAnimation(0.5f));
	}

	public void Shake()
	{
		if(GameController.Current != null)
		{
			GameController.Current.Camera.CameraEffects.Shake(1f, 1f, null, true);
		}
	}

	/// <summary>
	/// Fades _DisintegrateAmount from 1 to 0 over 0.15 s; HandOfGorkOff runs the opposite fade.
	/// </summary>
	public void HandOfGorkOn()
	{
		StartCoroutine(DissolveOff(0.15f));
	}


	public void HandOfGorkOff()
	{
		StartCoroutine(DissolveOn(0.15f));
	}

	public IEnumerator BanishEffect()
	{
		Instantiate(Resources.Load<GameObject>("VFX/Spawning/Banish"), transform.position, Quaternion.identity);

		yield return StartCoroutine(DissolveOn());
	}

	/// <summary>
	/// Spawns the banish VFX and waits one frame, then hides the weapon effect and switches to the
	/// ghost shader. The shader is left enabled because the disable flag is false.
	/// </summary>
	public IEnumerator WizardKilledEffect()
	{
		Instantiate(Resources.Load<GameObject>("VFX/Spawning/Banish"), transform.position, Quaternion.identity);

		yield return null;

		ShowWeaponEffect(false);
		GhostEffect(false);

	}

	/// <summary>
	/// Animates _DisintegrateAmount from 0 to 1, and DissolveOff runs it from 1 to 0. PetrifyOn and
	/// PetrifyOff drive _DiffuseAmount the same way with the stone shader.
	/// </summary>
	public IEnumerator DissolveOn(float time = 1f, bool disableAtEnd = false)
	{
		yield return StartCoroutine(
			RunRoutine(DissolveShader, "_DisintegrateAmount", disableAtEnd, time, 0f, 1f));
	}

	public IEnumerator DissolveOff(float time = 1f, bool disableAtEnd = false)
	{
		yield return StartCoroutine(
			RunRoutine(DissolveShader, "_DisintegrateAmount", disableAtEnd, time, 1f, 0f));
	}

	public IEnumerator PetrifyOn(float time = 1f, bool disableAtEnd = false)
	{
		yield return StartCoroutine(
			RunRoutine(StoneShader, "_DiffuseAmount", disableAtEnd, time, 1f, 0f));
	}

	public IEnumerator PetrifyOff(float time = 1f, bool disableAtEnd = false)
	{
		yield return StartCoroutine(
			RunRoutine(StoneShader, "_DiffuseAmount", disableAtEnd, time, 0f, 1f));
	}

	/// <summary>
	/// Raises the hologram shader's _ClipPower from 0 to 200 over the given time.
	/// </summary>
	public IEnumerator TeleportIn(float time, bool disableAtEnd = false)
	{
		yield return StartCoroutine(
			RunRoutine(HologramShader, "_ClipPower", disableAtEnd, time, 0f, 200f));
	}

	/// <summary>
	/// These carousel effects always disable the swapped shader when their fade ends.
	/// </summary>
	public IEnumerator ObjectCarouselEffectIn(float time)
	{
		yield return StartCoroutine(DissolveOff(time, true));
	}

	public IEnumerator ObjectCarouselEffectOut(float time)
	{
		yield return StartCoroutine(DissolveOn(time, true));
	}

	public void Dissolve(bool on, float time = 1f, bool disableAtEnd = false)
	{
		if(on)
			StartCoroutine(DissolveOn(time, disableAtEnd));
		else
			StartCoroutine(DissolveOff(time, disableAtEnd));
	}



	/// <summary>
	/// These presets pass the target colour, the fade-in and fade-out seconds and an optional hold
	/// to TurnIntoStoneRoutine.
	/// </summary>
	public void TheWithering()
	{
		StartCoroutine(TurnIntoStoneRoutine(Color.black, 4f, 4f));
	}

	public void FleshToStone()
	{
		StartCoroutine(TurnIntoStoneRoutine(Color.gray, .5f, 2f, .5f));
	}

	public void GlitteringRobe()
	{
		StartCoroutine(TurnIntoStoneRoutine(Color.white, 2f, 2f));
	}

	public void TransmutationOfLead()
	{
		StartCoroutine(TurnIntoStoneRoutine(Color.white, .25f, .25f, 3f));
	}

	public IEnumerator FinalTransmutation()
	{
		yield return StartCoroutine(TurnIntoStoneRoutine(new Color(1f, 0.78f, 0f), 2f, 2f));
	}

	public void PlagueOfRust()
	{
		Audio.TriggerEvent("sfx_spell_plague_of_rust", default(Fabric.EventAction));
		StartCoroutine(TurnIntoStoneRoutine(new Color(0.718f, 0.255f, 0.055f), 2f, 2f));
	}

	/// <summary>
	/// Does nothing when the string does not parse as a float.
	/// </summary>
	public void Scale(string scaleString)
	{
		float scale = 1f;
		if(float.TryParse(scaleString, out scale))
		{
			StartCoroutine(ScaleRoutine(scale));
		}
	}

	/// <summary>
	/// Tweens to the given uniform scale over 1 s, waits 1.1 s so that tween can finish, then
	/// tweens back to the scale captured at the start over 0.5 s.
	/// </summary>
	public IEnumerator ScaleRoutine(float scale)
	{
		var originalScale = transform.localScale;
		iTween.ScaleTo(gameObject, Vector3.one * scale, 1f);
		yield return new WaitForSeconds(1.1f);
		iTween.ScaleTo(gameObject, originalScale, 0.5f);

	}

	public void Toggle(bool isEnabled)
	{
		Swap.ToggleRenderers(isEnabled);
	}

	public IEnumerator ToggleOffDelayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		Swap.ToggleRenderers(false);
	}

	public void Teleport()
	{
		StartCoroutine(TeleportRoutine());
	}

	public void TeleportT(float time)
	{
		StartCoroutine(TeleportRoutine(time));
	}

	/// <summary>
	/// Records the starting node and waits for the lock. It then fades the hologram _ClipPower from
	/// 300 to 0 and waits until the creature's node changes. Finally it fades back from 0 to 300
	/// and releases the lock. While the node stays the same, the routine keeps waiting with
	/// _isRunning still true.
	/// </summary>
	public IEnumerator TeleportRoutine(float time = 1f)
	{
		NavNode fromNode = _creature != null ? _creature.Node : null;

		yield return StartCoroutine(WaitForTurn());

		_isRunning = true;

		Swap.Shader = HologramShader;
		Swap.Enable();

		var currentValue = 300f;
		Swap.SetValue("_ClipPower", currentValue);
		Swap.SetValue("_RimColor", HologramColor);

		var endTime = Time.time + time;
		while(endTime > Time.time)
		{
			// Progress is 1 minus the fraction of time left; with a time of 1 and 0.25 s left, the
			// progress is 0.75 and the clip power is 75.
			currentValue = Mathf.Lerp(300f, 0f, Mathf.Clamp01(1 - (endTime - Time.time) / time));
			Swap.SetValue("_ClipPower", currentValue);
			yield return null;
		}
		Swap.SetValue("_ClipPower", 0f);
		//Once the creature points to the new Node, we will turn this Creature inside out
		if(_creature != null)
		{
			while(fromNode == _creature.Node)
				yield return null;
		}
		endTime = Time.time + time;
		while(endTime > Time.time)
		{
			currentValue = Mathf.Lerp(0f, 300f, Mathf.Clamp01(1 - (endTime - Time.time) / time));
			Swap.SetValue("_ClipPower", currentValue);
			yield return null;
		}

		yield return null;

		Swap.Disable();
		_isRunning = false;
	}

	/// <summary>
	/// An empty property name means nothing is animated and only the ghost shader is swapped in.
	/// Passing true disables the swap one frame later. The modifier handler passes false while
	/// CloakOfShadow is present, which keeps the ghost look.
	/// </summary>
	public void GhostEffect(bool disable, float time = 1f)
	{
		StartCoroutine(RunRoutine(GhostShader, string.Empty, disable, time, 1f, 0f));
	}

	#endregion

	#region EffectsTools

	/// <summary>
	/// Takes the lock and hides the weapon. It fades the stone shader in from the current _Color
	/// toward the target colour, holds for waitTime, then fades back. At the end it restores the
	/// original colour, disables the swap, shows the weapon again and releases the lock.
	/// </summary>
	IEnumerator TurnIntoStoneRoutine(Color color, float fadeIn = 2f, float fadeOut = 2f, float waitTime = 0f)
	{
		yield return StartCoroutine(WaitForTurn());

		_isRunning = true;

		ShowWeaponEffect(false);
		Swap.Disable();

		Swap.Shader = StoneShader;
		Swap.Enable();
		Swap.SetValue("_BaseTex", StoneTexture);
		Swap.SetValue("_GrungeTex", DirtTexture);

		Color fromColor = Swap.GetColor("_Color");
		Color toColor = color;
		float startTime = Time.time;
		float endTime = startTime + fadeIn;
		float currentValue;
		while(Time.time < endTime)
		{
			currentValue = Mathf.Lerp(1f, 0f, Mathf.Clamp01((Time.time - startTime) / fadeIn));
			Swap.SetValue("_DiffuseAmount", currentValue);
			// At a diffuse amount of 1 the colour is the original and at 0 it is the target; at
			// 0.5 it is halfway between the two.
			Swap.SetValue("_Color", Color.Lerp(toColor, fromColor, currentValue));
			yield return null;
		}

		Swap.SetValue("_DiffuseAmount", 0f);
		Swap.SetValue("_Color", toColor);

		if(waitTime > 0f)
		{
			yield return new WaitForSeconds(waitTime);
		}

		startTime = Time.time;
		endTime = startTime + fadeOut;
		while(Time.time < endTime)
		{
			currentValue = Mathf.Lerp(0f, 1f, Mathf.Clamp01((Time.time - startTime) / fadeOut));
			Swap.SetValue("_DiffuseAmount", currentValue);
			Swap.SetValue("_Color", Color.Lerp(toColor, fromColor, currentValue));
			yield return null;
		}

		Swap.SetValue("_DiffuseAmount", 1f);
		Swap.SetValue("_Color", fromColor);
		yield return null;

		Swap.Disable();
		ShowWeaponEffect(true);
		_isRunning = false;
	}

	/// <summary>
	/// Applies the textures the chosen shader needs, then lerps the property from one value to the
	/// other over the given time. The property is finally set to exactly the end value, because the
	/// last frame can stop short of it. With a time of 0 the loop is skipped and the end value is
	/// set at once. One frame passes before the optional Disable.
	/// </summary>
	IEnumerator RunRoutine(Shader shader, string propertyName, bool disable = false, float time = 1f, float from = 1f, float to = 0f)
	{
		if(Swap == null)
		{
			Debug.LogWarning("Could not find Shader Swapper", gameObject);
			yield break;
		}

		Swap.Shader = shader;
		Swap.Enable();

		if(shader == DissolveShader)
		{
			Swap.SetValue("_NoiseTex", DissolveTexture);
		}
		else if(shader == StoneShader)
		{
			Swap.SetValue("_BaseTex", StoneTexture);
			Swap.SetValue("_GrungeTex", DirtTexture);
		}

		if(!string.IsNullOrEmpty(propertyName))
		{
			var currentValue = from;
			Swap.SetValue(propertyName, currentValue);
			var endTime = Time.time + time;

			while(endTime > Time.time)
			{
				currentValue = Mathf.Lerp(from, to, 1 - (endTime - Time.time) / time);
				Swap.SetValue(propertyName, currentValue);
				yield return null;
			}

			Swap.SetValue(propertyName, to);
		}

		yield return null;

		if(disable)
			Swap.Disable();
	}

	/// <summary>
	/// Polls once per frame until no locked routine is running.
	/// </summary>
	IEnumerator WaitForTurn()
	{
		while(_isRunning)
			yield return null;
	}

	/// <summary>
	/// Only CloakOfShadow has a visual response; other modifiers are ignored.
	/// </summary>
	void OnCreatureModifierChanged(CreatureInstance creature, CreatureModifier modifier)
	{
		var value = creature.HasModifier(modifier);
		switch(modifier)
		{
		case CreatureModifier.CloakOfShadow:
			GhostEffect(!value);
			break;
		}
	}

	/// <summary>
	/// A human player's wizard gets the ghost-style death effect; every other creature is banished
	/// with a full dissolve.
	/// </summary>
	void OnCreatureKilled(UnitInstance unit)
	{
		var creature = (CreatureInstance)unit;
		if(creature.IsWizard && creature.Player.IsHuman)
		{
			StartCoroutine(WizardKilledEffect());
		}
		else
		{
			StartCoroutine(BanishEffect());
		}
	}

	public void ShowWeaponEffect(bool show)
	{
		if(WeaponEffect == null)
			return;
		WeaponEffect.SetActive(show);
	}

	#endregion

	#region Unity
	public void Start()
	{
		_creature = GetComponentInParent<CreatureInstance>();
		if(_creature != null)
		{
			_creature.ModifierChanged += OnCreatureModifierChanged;
			_creature.Killed += OnCreatureKilled;
		}
	}

	/// <summary>
	/// Unsubscribes so the creature's events stop calling into this destroyed component.
	/// </summary>
	public void OnDestroy()
	{
		if(_creature != null)
		{
			_creature.ModifierChanged -= OnCreatureModifierChanged;
			_creature.Killed -= OnCreatureKilled;
		}
	}
	#endregion

}
