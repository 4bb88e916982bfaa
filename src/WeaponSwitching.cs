using Rewired;
using UnityEngine;

/// <summary>
/// Cycles the player's weapons on "SwitchWeapon"; only the current one is active.
/// </summary>
public class WeaponSwitching : MonoBehaviour {
    [SerializeField] IntVariable currentWeapon;
    // 0 basic, 1 shotgun, 2 grenade launcher.
    [SerializeField] CallMixinActions[] weapons;

    private Player control;
    private bool init;

    private void Start() {
        SelectWeapon(currentWeapon.Value);
    }

    private void Update() {
        if (init == false) {
            control = ReInput.players.GetPlayer(0);
            init = true;
        }

        if (control.GetButtonDown("SwitchWeapon")) {
            currentWeapon.Value = (currentWeapon.Value + 1) % weapons.Length;
            SelectWeapon(currentWeapon.Value);
        }
    }

    private void SelectWeapon(int index) {
        for (int i = 0; i < weapons.Length; i++) {
            weapons[i].isActive = i == index;
        }
    }
}
