/*
 * Adds, removes or sets a creature modifier on the target creature and, unless the effect is
 * permanent, undoes it in Remove. Apply records every creature it touches in _appliedTo, and
 * Remove acts only on creatures in that list by inverting the operation. Add is undone by removing
 * Value, Remove by adding Value back, and Set by adding the gap between the recorded original and
 * the current value. Init restores the settings, the last original value and the applied list from
 * saved data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class EffectActionModifier : EffectAction
{
	//--------------------------------------------------------------------------
	#region Members

	[SerializeField]
	private CreatureModifier _modifier;

	[SerializeField]
	private EffectActionMod _mod;

	[SerializeField]
	[HideInInspectorIfNotAttribute("_modifier", CreatureModifier.TakeAdditionalDamage,
											    CreatureModifier.Regeneration,
							     				CreatureModifier.MoveDamage,
											    CreatureModifier.ElevationSickness,
											    CreatureModifier.Frenzy,
											    CreatureModifier.DieRollMod,
											    CreatureModifier.TakeReducedDamage,
												CreatureModifier.SpellStrengthMod,
                                                CreatureModifier.EnemyToughnessOverride,
                                                CreatureModifier.EnemyDieRollMod,
												CreatureModifier.SpellStrengthMultiplyMod)]
	private int _value = 0;

	[SerializeField]
	private bool _isPermanent = false;

	/// <summary>
	/// Holds the value seen by the latest Set. Remove falls back to it for creatures with no entry
	/// in _originalValues, such as after Init, which restores only this one value.
	/// </summary>
	private int _originalValue = 0;

	private readonly List<CreatureInstance> _appliedTo = new List<CreatureInstance>();

	/// <summary>
	/// Keeps each creature's value from before Set, so undoing one creature never uses another's
	/// original.
	/// </summary>
	private readonly Dictionary<CreatureInstance, int> _originalValues = new Dictionary<CreatureInstance, int>();

	#endregion // Members



	//--------------------------------------------------------------------------
	#region Properties

	public override EffectActionType Type
	{
		get { return EffectActionType.Modifier; }
	}

	public CreatureModifier Modifier
	{
		get { return _modifier; }
	}

	public EffectActionMod Mod
	{
		get { return _mod; }
	}

	public int Value
	{
		// Toggle modifiers always count as 1, whatever _value holds.
		get { return _modifier.IsToggle() ? 1 : _value; }
	}

	public bool IsPermanent
	{
		get { return _isPermanent; }
	}

	public int OriginalValue
	{
		get { return _originalValue; }
	}

	public List<CreatureInstance> AppliedToCreatures
	{
		get { return _appliedTo; }
	}

	#endregion // Properties
	


	//--------------------------------------------------------------------------
	#region Public

	public override bool Apply(EffectActionArgs args)
	{
		if (args.TargetCreature == null || CanApply(args) == false)
			return false;

		// Terror is refused against a creature with ImmunityToTerror before anything is recorded.
		if (_modifier == CreatureModifier.Terror && args.TargetCreature.HasModifier(CreatureModifier.ImmunityToTerror))
			return false;

		// A creature applied twice is listed twice, and each Remove call undoes one entry.
		_appliedTo.Add(args.TargetCreature);

		switch (_mod)
		{
			case EffectActionMod.Add:
				args.TargetCreature.AddModifier(_modifier, Value);
				break;

			case EffectActionMod.Remove:
				args.TargetCreature.RemoveModifier(_modifier, Value);
				break;

			case EffectActionMod.Set:
				_originalValue = args.TargetCreature.GetModifierValue(_modifier);
				_originalValues[args.TargetCreature] = _originalValue;
				args.TargetCreature.SetModifier(_modifier, Value);
				break;

			default:
				return false;
		}
		
		return true;
	}

	public override void Remove(EffectActionArgs args)
	{
		// Don't remove permanent stuff
		if (_isPermanent == true)
			return;

		if (args.TargetCreature == null)
			return;

		if (_appliedTo.Contains(args.TargetCreature) == false)
			return;

		_appliedTo.Remove(args.TargetCreature);

		switch (_mod)
		{
			case EffectActionMod.Add:
				args.TargetCreature.RemoveModifier(_modifier, Value);
				break;
			
			case EffectActionMod.Remove:
				args.TargetCreature.AddModifier(_modifier, Value);
				break;
			
			case EffectActionMod.Set:
				int original;
				if (_originalValues.TryGetValue(args.TargetCreature, out original) == false)
					original = _originalValue;
				_originalValues.Remove(args.TargetCreature);
				// Adding the difference returns the modifier to its original value. For example,
				// original 2 and current 5 passes -3 to AddModifier.
				int diffValue = original - args.TargetCreature.GetModifierValue(_modifier);
				args.TargetCreature.AddModifier(_modifier, diffValue);
				break;
		}
	}

	public override string GetName()
	{
		return string.Format("Modifier ({0})", _modifier);
	}

	public override void Init(IOEffectAction data)
	{
		base.Init(data);

		IOEffectActionModifier modifierData = data as IOEffectActionModifier;

		_modifier = (CreatureModifier) modifierData.Modifier;
		_mod = (EffectActionMod) modifierData.Mod;
		_value = modifierData.Value;
		_originalValue = modifierData.OriginalValue;
		_isPermanent = modifierData.IsPermanent;
		// Saved creatures are appended to the existing list instead of replacing it.
		_appliedTo.AddRange(modifierData.AppliedToCreatures);
	}

	#endregion // Public

}
