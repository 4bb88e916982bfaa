/*
 * A component whose Start and Update bodies are empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrentWeaponCooldownUI : MonoBehaviour{
    void Start() {
        
    }

    void Update() {
        
    }
}
