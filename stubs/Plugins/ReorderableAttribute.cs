// Stand-in for the Reorderable editor plug-in's attribute (global namespace: ReorderableAttribute): it only changes
// how an array is drawn in the Unity editor, so here it is a marker with no effect in play.
using System;

[AttributeUsage(AttributeTargets.Field)]
public class ReorderableAttribute : Attribute
{
}
