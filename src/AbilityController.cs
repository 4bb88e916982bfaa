using UnityEngine;

/// <summary>
/// Runs the player's unlocked abilities. Unlocks are stored in PlayerPrefs, so they persist
/// between sessions.
/// </summary>
public class AbilityController : MonoBehaviour {
    private ChargeJump chargeJump;

    private void Awake() {
        chargeJump = GetComponentInChildren<ChargeJump>();
    }

    /// <summary>
    /// 1 is the charge jump; other values do nothing.
    /// </summary>
    public void ToggleAbility(int ability) {
        if (ability == 1) {
            PlayerPrefs.SetInt("chargeJump", PlayerPrefs.GetInt("chargeJump", 0) == 0 ? 1 : 0);
        }
    }

    public void CastAbility() {
        if (PlayerPrefs.GetInt("chargeJump", 0) != 0) {
            chargeJump.Cast();
        }
    }
}
