using System;
using Rewired;
using UnityEngine;

/// <summary>
/// In ball form on the ground, holding Jump charges a launch toward the aim; releasing fires it,
/// faster the longer it was held.
/// </summary>
public class ChargeJump : MonoBehaviour {
    public bool casting;
    public bool canChangeForm = true;

    [SerializeField] FloatVariable ChargeJumpCooldownTimer;
    [SerializeField] FloatVariable MaxChargeJumpCooldownTimer;
    [SerializeField] float maxChargeTime = 1f;
    [SerializeField] float minLaunchSpeed = 10f;
    [SerializeField] float maxLaunchSpeed = 25f;

    private PlayerBase player;
    private Player control;
    private bool init;
    private bool invert, gamepad;
    private float chargeTime;

    private void Awake() {
        player = GetComponentInParent<PlayerBase>();
        UpdateInputs();
    }

    private void Update() {
        ChargeJumpCooldownTimer.SetValue(Mathf.Min(ChargeJumpCooldownTimer.Value + Time.deltaTime, MaxChargeJumpCooldownTimer.Value));
    }

    /// <summary>
    /// Called every frame while the ability is unlocked.
    /// </summary>
    public void Cast() {
        if (init == false) {
            control = ReInput.players.GetPlayer(0);
            init = true;
        }

        if (casting && !control.GetButton("Jump")) {
            Launch();
        }
        else if (PlayerBase.IsBall && player.Grounded && ChargeJumpCooldownTimer.Value >= MaxChargeJumpCooldownTimer.Value && control.GetButton("Jump")) {
            if (!casting) {
                casting = true;
                canChangeForm = false;
                chargeTime = 0;
                player.PlayerAudioController.PlayLaunchSound(1);
            }

            if (chargeTime < maxChargeTime) {
                chargeTime = Mathf.Min(chargeTime + Time.deltaTime, maxChargeTime);
                if (chargeTime >= maxChargeTime) {
                    player.PlayerAudioController.PlayLaunchSound(2);
                }
            }
        }
    }

    /// <summary>
    /// Launches toward the aim: along the stick (against it when inverted) or toward the mouse.
    /// </summary>
    private void Launch() {
        Vector2 direction;
        if (gamepad) {
            direction = new Vector2(control.GetAxis("AimX"), control.GetAxis("AimY"));
            if (invert) {
                direction = -direction;
            }
        }
        else {
            direction = Camera.main.ScreenToWorldPoint(Input.mousePosition) - player.transform.position;
        }

        float speed = Mathf.Lerp(minLaunchSpeed, maxLaunchSpeed, chargeTime / maxChargeTime);
        player.MyRigidBody.velocity = direction.normalized * speed;
        player.PlayerAudioController.PlayLaunchSound(0);

        casting = false;
        canChangeForm = true;
        ChargeJumpCooldownTimer.SetValue(0);
    }

    public void CancelAbility() {
        casting = false;
        canChangeForm = true;
        chargeTime = 0;
    }

    public void UpdateInputs() {
        invert = Convert.ToBoolean(PlayerPrefs.GetInt("invertStick", 0));
        gamepad = Convert.ToBoolean(PlayerPrefs.GetInt("Gamepad", 0));
    }
}
