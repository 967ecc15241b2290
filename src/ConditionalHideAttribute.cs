using System;
using UnityEngine;

/// <summary>
/// Shows a field in the inspector only while another field allows it.
/// </summary>
public class ConditionalHideAttribute : PropertyAttribute
{
	public readonly string conditionalSourceField;
	public readonly bool hideInInspector;
	public readonly Type enumType;
	public readonly int enumValue;

	/// <summary>
	/// Shown while the named bool field is true; hideInInspector hides it rather than greying it
	/// out.
	/// </summary>
	public ConditionalHideAttribute(string conditionalSourceField, bool hideInInspector)
	{
		this.conditionalSourceField = conditionalSourceField;
		this.hideInInspector = hideInInspector;
	}

	/// <summary>
	/// Shown while the object's field of type enumType holds enumValue.
	/// </summary>
	public ConditionalHideAttribute(Type enumType, int enumValue)
	{
		this.enumType = enumType;
		this.enumValue = enumValue;
	}
}
