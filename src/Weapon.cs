using UnityEngine;

/// <summary>
/// Marks the player's weapon object.
/// </summary>
public class Weapon : MonoBehaviour {
}
