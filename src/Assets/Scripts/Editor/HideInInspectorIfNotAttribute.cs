using UnityEngine;

/// <summary>
/// Hides a serialized property if the specified condition does not match.
/// </summary>
public class HideInInspectorIfNotAttribute : PropertyAttribute
{
    public string Property;
    public object[] Values;

    /// <summary>
    /// Because Values uses params, passing no values yields an empty array rather than null.
    /// </summary>
    public HideInInspectorIfNotAttribute(string property, params object[] values)
    {
        this.Property = property;
        this.Values = values;
    }
}
