/*
 * Attribute that holds a Min and Max integer, set only through its constructor, for a property
 * drawer to read.
 */
using UnityEngine;

public class EnumRangeAttribute : PropertyAttribute
{
    public int Min { get; private set; }
    public int Max { get; private set; }

    public EnumRangeAttribute(int min, int max)
    {
        this.Min = min;
        this.Max = max;
    }
} 
