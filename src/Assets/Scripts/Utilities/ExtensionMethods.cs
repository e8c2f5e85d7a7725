using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's extension methods: flag tests of its [Flags] enums, directions, modifiers, and helpers on Unity types.
/// </summary>
public static class ExtensionMethods
{
	//--------------------------------------------------------------------------
	#region Flags

	// IsSet: every bit of flag is set in self (true for an empty flag). IsAnySet: at least one bit of flags is set.

	public static bool IsSet(this NavNodeType self, NavNodeType flag)
	{
		return (self & flag) == flag;
	}

	public static bool IsSet(this NavLinkFlag self, NavLinkFlag flag)
	{
		return (self & flag) == flag;
	}

	public static bool IsSet(this NavLocalDirection self, NavLocalDirection flag)
	{
		return (self & flag) == flag;
	}

	public static bool IsSet(this ActionTargets self, ActionTargets flag)
	{
		return (self & flag) == flag;
	}

	public static bool IsAnySet(this ActionTargets self, ActionTargets flags)
	{
		return (self & flags) != 0;
	}

	public static bool IsSet(this ActionTargeting self, ActionTargeting flag)
	{
		return (self & flag) == flag;
	}

	public static bool IsSet(this PassiveActionTriggers self, PassiveActionTriggers flag)
	{
		return (self & flag) == flag;
	}

	#endregion // Flags



	//--------------------------------------------------------------------------
	#region Directions

	// The eight directions clockwise seen from above, starting with Z+ (yaw 0); each is 45 degrees further.
	private static readonly NavLocalDirection[] Clockwise =
	{
		NavLocalDirection.ZPluss,
		NavLocalDirection.ZPlussXPluss,
		NavLocalDirection.XPluss,
		NavLocalDirection.ZMinusXPluss,
		NavLocalDirection.ZMinus,
		NavLocalDirection.ZMinusXMinus,
		NavLocalDirection.XMinus,
		NavLocalDirection.ZPlussXMinus
	};

	/// <summary>
	/// The opposite direction (None stays None).
	/// </summary>
	public static NavLocalDirection Flip(this NavLocalDirection direction)
	{
		int index = System.Array.IndexOf(Clockwise, direction);
		return index < 0 ? NavLocalDirection.None : Clockwise[(index + 4) % 8];
	}

	/// <summary>
	/// The next of the eight directions clockwise seen from above (None stays None).
	/// </summary>
	public static NavLocalDirection NextClockwise(this NavLocalDirection direction)
	{
		int index = System.Array.IndexOf(Clockwise, direction);
		return index < 0 ? NavLocalDirection.None : Clockwise[(index + 1) % 8];
	}

	/// <summary>
	/// The rotation facing the direction (identity for None).
	/// </summary>
	public static Quaternion ToRotation(this NavLocalDirection direction)
	{
		int index = System.Array.IndexOf(Clockwise, direction);
		return index < 0 ? Quaternion.identity : Quaternion.Euler(0f, index * 45f, 0f);
	}

	/// <summary>
	/// The direction whose yaw is within tolerance degrees of the rotation's yaw, None if there is none.
	/// </summary>
	public static NavLocalDirection ToDirection(this Quaternion rotation, float tolerance)
	{
		float yaw = rotation.eulerAngles.y;
		for (int i = 0; i < Clockwise.Length; i++)
		{
			if (Mathf.Abs(Mathf.Repeat(i * 45f - yaw + 180f, 360f) - 180f) <= tolerance)
				return Clockwise[i];
		}

		return NavLocalDirection.None;
	}

	#endregion // Directions



	//--------------------------------------------------------------------------
	#region Game enums

	/// <summary>
	/// Whether the modifier is on/off (active while its count is above 0) rather than a value that counts as set.
	/// </summary>
	public static bool IsToggle(this CreatureModifier modifier)
	{
		switch (modifier)
		{
			case CreatureModifier.TakeAdditionalDamage:
			case CreatureModifier.TakeReducedDamage:
			case CreatureModifier.Regeneration:
			case CreatureModifier.MoveDamage:
			case CreatureModifier.ElevationSickness:
			case CreatureModifier.Frenzy:
			case CreatureModifier.DieRollMod:
			case CreatureModifier.EnemyDieRollMod:
			case CreatureModifier.EnemyToughnessOverride:
			case CreatureModifier.SpellStrengthMod:
			case CreatureModifier.SpellStrengthMultiplyMod:
			case CreatureModifier.SpellcasterDamageMod:
				return false;

			default:
				return true;
		}
	}

	/// <summary>
	/// The bit of the modifier in a creature's modifier mask.
	/// </summary>
	public static long BitMask(this CreatureModifier modifier)
	{
		return 1L << (int)modifier;
	}

	public static ActionType ToActionType(this AuraType type)
	{
		return type == AuraType.Hex ? ActionType.Hex : ActionType.Harm;
	}

	/// <summary>
	/// The sign the GUI shows before the value of the modification.
	/// </summary>
	public static string ToText(this EffectActionMod mod)
	{
		switch (mod)
		{
			case EffectActionMod.Add:
				return "+";
			case EffectActionMod.Remove:
				return "-";
			case EffectActionMod.Set:
				return "=";
			case EffectActionMod.Double:
				return "x";
			case EffectActionMod.Half:
				return "/";
			default:
				return string.Empty;
		}
	}

	/// <summary>
	/// Whether the lore is the lore of the wind (each lore has the value of its wind).
	/// </summary>
	public static bool IsPartOfWind(this LoresOfMagic lore, WindsOfMagic wind)
	{
		return lore != LoresOfMagic.None && (int)lore == (int)wind;
	}

	#endregion // Game enums



	//--------------------------------------------------------------------------
	#region Unity

	public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
	{
		T component = gameObject.GetComponent<T>();
		if (component == null)
			component = gameObject.AddComponent<T>();

		return component;
	}

	public static T GetOrAddComponent<T>(this Component self) where T : Component
	{
		return self.gameObject.GetOrAddComponent<T>();
	}

	public static void SetGameObjectActive(this Component self, bool active)
	{
		if (self != null)
			self.gameObject.SetActive(active);
	}

	public static void SetLayerRecursively(this GameObject gameObject, string layerName)
	{
		SetLayerRecursively(gameObject.transform, LayerMask.NameToLayer(layerName));
	}

	private static void SetLayerRecursively(Transform transform, int layer)
	{
		transform.gameObject.layer = layer;
		for (int i = 0; i < transform.childCount; i++)
			SetLayerRecursively(transform.GetChild(i), layer);
	}

	/// <summary>
	/// The first descendant (depth first) with the name, null if there is none.
	/// </summary>
	public static Transform GetChild(this Transform transform, string name)
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (child.name == name)
				return child;

			Transform found = child.GetChild(name);
			if (found != null)
				return found;
		}

		return null;
	}

	/// <summary>
	/// The index of the child among the transform's children, -1 if it is not one of them.
	/// </summary>
	public static int GetChildIndex(this Transform transform, Transform child)
	{
		for (int i = 0; i < transform.childCount; i++)
		{
			if (transform.GetChild(i) == child)
				return i;
		}

		return -1;
	}

	// The colours of the desaturated widgets, to give back when they are saturated again.
	private static readonly Dictionary<UIWidget, Color> DesaturatedColors = new Dictionary<UIWidget, Color>();

	/// <summary>
	/// Greys out (or restores) the colours of every widget under the object.
	/// </summary>
	public static void SetDesaturated(this GameObject gameObject, bool desaturated)
	{
		foreach (UIWidget widget in gameObject.GetComponentsInChildren<UIWidget>(true))
		{
			Color original;
			bool isDesaturated = DesaturatedColors.TryGetValue(widget, out original);
			if (desaturated && !isDesaturated)
			{
				Color color = widget.color;
				float grey = color.r * 0.299f + color.g * 0.587f + color.b * 0.114f;
				DesaturatedColors.Add(widget, color);
				widget.color = new Color(grey, grey, grey, color.a);
			}
			else if (!desaturated && isDesaturated)
			{
				DesaturatedColors.Remove(widget);
				widget.color = new Color(original.r, original.g, original.b, widget.color.a);
			}
		}
	}

	/// <summary>
	/// The vector on the XZ plane (y = 0).
	/// </summary>
	public static Vector3 XZ(this Vector3 vector)
	{
		return new Vector3(vector.x, 0f, vector.z);
	}

	public static Color ToBrightnessMultiply(this Color color, float brightness)
	{
		return new Color(color.r * brightness, color.g * brightness, color.b * brightness, color.a);
	}

	public static Color Invert(this Color color)
	{
		return new Color(1f - color.r, 1f - color.g, 1f - color.b, color.a);
	}

	/// <summary>
	/// The value brought into [min, max]: repeated (Loop, Default), back and forth (PingPong) or clamped (the others).
	/// </summary>
	public static float WrapValue(this float value, float min, float max, WrapMode mode)
	{
		if (mode == WrapMode.PingPong)
			return min + Mathf.PingPong(value - min, max - min);

		if (mode == WrapMode.Loop || mode == WrapMode.Default)
			return min + Mathf.Repeat(value - min, max - min);

		return Mathf.Clamp(value, min, max);
	}

	#endregion // Unity
}

// AIAttackAction.cs imports this namespace; the extension methods themselves are global, like the code that calls them.
namespace Extensions
{
}
