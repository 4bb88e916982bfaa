using UnityEngine;

/// <summary>
/// An int kept in an asset so several scripts can share it.
/// </summary>
public class IntVariable : ScriptableObject {
    public int Value;
}
