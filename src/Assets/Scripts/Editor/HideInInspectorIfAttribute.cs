using UnityEngine;

/// <summary>
/// Hides a serialized property if the specified condition matches.
/// </summary>
public class HideInInspectorIfAttribute : PropertyAttribute
{
    public string Property;
    public object[] Values;

    /// <summary>
    /// Because Values uses params, passing no values yields an empty array rather than null.
    /// </summary>
    public HideInInspectorIfAttribute(string property, params object[] values)
    {
        this.Property = property;
        this.Values = values;
    }
}
