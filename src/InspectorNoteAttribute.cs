/*
 * Property attribute carrying a header and an optional message (empty by default) for annotating
 * serialized fields in the inspector.
 */
using UnityEngine;

public class InspectorNoteAttribute : PropertyAttribute
{
    public readonly string header;
    public readonly string message;

    public InspectorNoteAttribute(string header, string message = "")
    {
        this.header = header;
        this.message = message;
    }
}
