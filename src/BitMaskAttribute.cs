using UnityEngine;

#region Attributes

/// <summary>
/// Uses bit masking util and shows as a popup
/// </summary>
public class BitMaskAttribute : PropertyAttribute
{
    /// <summary>
    /// The attribute only stores this type.
    /// </summary>
    public System.Type propType;
    public BitMaskAttribute(System.Type aType) { propType = aType; }
}

#endregion
