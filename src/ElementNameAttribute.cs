/*
 * Inspector-only attribute that names list elements after one of their fields; the game never
 * reads it.
 */
using System;

[AttributeUsage(AttributeTargets.Field)]
public class ElementNameAttribute : Attribute
{
    public readonly string FieldName;
    public readonly bool ShowIndex;

    public ElementNameAttribute(string fieldName, bool showIndex = true)
    {
        FieldName = fieldName;
        ShowIndex = showIndex;
    }
}
