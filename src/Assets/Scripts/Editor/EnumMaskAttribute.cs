/*
 * Marker attribute with no fields, placed on serialized fields so a matching property drawer can
 * handle them.
 */
using UnityEngine;

public class EnumMaskAttribute : PropertyAttribute
{
}
