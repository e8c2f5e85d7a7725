/*
 * Marker attribute with no data, placed on serialized fields for a property drawer to act on.
 */
using UnityEngine;

public class DisableInInspectorAttribute : PropertyAttribute
{}
