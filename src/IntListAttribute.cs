using UnityEngine;

/// <summary>
/// Derived attribute class for int integer pickers with names.
/// </summary>
public class IntListAttribute : PropertyAttribute
{
  /// <summary>
  /// Names (without the / prefix) to show in the drop down.
  /// </summary>
  public string[] Names;

  /// <summary>
  /// Values to show as pickable in the drop down.
  /// </summary>
  public int[] Values;

  /// <summary>
  /// Constructor for int integer picker drop down using explicit parameter
  /// containers.
  /// </summary>
  /// <param name="names">Names (without the / prefix) to show in the drop
  /// down.</param>
  /// <param name="values">Values to show as pickable in the drop down.</param>
  public IntListAttribute(string[] names, int[] values)
  {
    // Names and Values are matched by index, so both arrays must have the same length and order.
    Names  = names;
    Values = values;
  }
} // class IntListAttribute
