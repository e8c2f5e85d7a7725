/*
 * Attribute that stores the System.Type given to its constructor, for a property drawer to read.
 */
using System;
using UnityEngine;

public class ResourceAttribute : PropertyAttribute
{
	public Type Type;

	public ResourceAttribute(Type type)
	{
		Type = type;
	}
}
