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
    /// 1 unlocks the charge jump, and it stays unlocked however often it is called; other values do nothing.
    /// </summary>
    public void ToggleAbility(int ability) {
        if (ability == 1) {
            PlayerPrefs.SetInt("chargeJump", 1);
        }
    }

    public void CastAbility() {
        if (PlayerPrefs.GetInt("chargeJump", 0) != 0) {
            chargeJump.Cast();
        }
    }
}
