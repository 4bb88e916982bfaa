using UnityEngine;

/// <summary>
/// Marker type, found by Aiming to show and hide the crosshair.
/// </summary>
public class Crosshair : MonoBehaviour {
    // Start is called before the first frame update
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }
}
