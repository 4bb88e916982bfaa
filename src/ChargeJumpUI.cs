/*
 * Each frame, shows the charge-jump icon only when the stored "chargeJump" preference is nonzero,
 * and fills the slider with the cooldown as a fraction of its maximum.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChargeJumpUI : MonoBehaviour{

    bool isEnabled;
    Image image;
    Slider cooldownBar;
    [SerializeField] FloatVariable ChargeJumpCooldownTimer;
    [SerializeField] FloatVariable MaxChargeJumpCooldownTimer;

    private void Awake() {
        image = GetComponent<Image>();
        cooldownBar = GetComponent<Slider>();
    }

    void Update(){
        isEnabled = Convert.ToBoolean(PlayerPrefs.GetInt("chargeJump"));
        image.enabled = isEnabled;
        // For example, 1.5 of 3 seconds gives 0.5.
        cooldownBar.value = ChargeJumpCooldownTimer.Value / MaxChargeJumpCooldownTimer.Value;
    }
}
