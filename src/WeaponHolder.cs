using UnityEngine;

/// <summary>
/// Marks a point that weapons are held at and projectiles spawn from.
/// </summary>
public class WeaponHolder : MonoBehaviour {
}
