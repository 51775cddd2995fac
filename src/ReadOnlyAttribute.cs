using UnityEngine;

// Marks a field the inspector shows without letting it be edited.
public class ReadOnlyAttribute : PropertyAttribute
{
}
