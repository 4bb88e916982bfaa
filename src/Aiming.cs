/*
 * Points the player's weapon holders at a mouse or right-stick aim each frame after movement,
 * turns the character to face the aimed side, and fires weapon logic while Shoot is held.
 * LateUpdate picks the mouse or stick path from the flag CheckInput reads, stores the angle in
 * degrees, then RotateWeapon applies it and CheckIfShoot fires. Facing, ball form, life and win
 * state are static PlayerBase flags shared with other components, and other components also call
 * FlipSprite.
 */
using System;
using Rewired;
using UnityEngine;

public class Aiming : MonoBehaviour {
    private Player control;
    private bool init;

    private float angle;
    private bool aiming;

    private Weapon _weapon;
    private WeaponHolder[] _weaponHolder;
    private Animator _myAnimator;
    private PlayerBase _player;
    private Crosshair crosshair;
    private CallMixinActions[] weaponLogic;

    private bool gamepad;

    private void Awake() {
        weaponLogic = GetComponentsInChildren<CallMixinActions>();
        _weapon = GetComponentInChildren<Weapon>();
        _weaponHolder = GetComponentsInChildren<WeaponHolder>();
        _myAnimator = GetComponent<Animator>();
        _player = GetComponent<PlayerBase>();
        crosshair = GetComponentInChildren<Crosshair>();

        aiming = false;
        crosshair.gameObject.SetActive(false);

        CheckInput(); //check if "aim on the mouse" or on the right joystick of the gamepad
    }

    private void LateUpdate() {
        if (init == false) {
            // Until this first run control is null, so the stick path and shooting rely on it
            // having happened.
            control = ReInput.players.GetPlayer(0);
            init = true;
        }

        if (!PlayerBase.IsAlive) return;
        if (PlayerBase.Win == true) return;

        if (gamepad != true) //if gamepad false then player using Mouse
        {
            angle = CalculateMouseAngle();
        }
        else // if player using gamepad then assign values from right stick to normalized direction for wepaon
        {
            angle = CalculateStickAngle();
        }

        RotateWeapon();
        CheckIfShoot();
    }

    /// <summary>
    /// Any nonzero stored value selects stick aiming and a missing key selects the mouse; Awake
    /// reads it once, so call this again after the setting changes.
    /// </summary>
    public void CheckInput() {
        int val = PlayerPrefs.GetInt("Gamepad", 0);
        gamepad = Convert.ToBoolean(val);
    }

    /// <summary>
    /// Facing left uses Euler(180, 0, -angle): the turn about x mirrors the -angle turn, so each
    /// holder's right axis still points at angle (150° gives 150° either way) while its local up is
    /// flipped.
    /// </summary>
    private void RotateWeapon() {
        foreach (var weaponHolder in _weaponHolder) {
            if (PlayerBase.FacingRight) {
                weaponHolder.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            }
            else {
                weaponHolder.transform.rotation = Quaternion.Euler(180f, 0f, -angle);
            }
        }
    }

    /// <summary>
    /// Atan2 gives degrees in (-180, 180] with 0 to the right; facing right with the mouse up-left
    /// at 135° flips the character, and exactly ±90° flips neither way.
    /// </summary>
    private float CalculateMouseAngle() {
        Vector2 pointDir = Camera.main.ScreenToWorldPoint(Input.mousePosition) - transform.position;
        pointDir.Normalize();
        float angle = Mathf.Atan2(pointDir.y, pointDir.x) * Mathf.Rad2Deg;

        if (PlayerBase.FacingRight) {
            if (angle < -90 || angle > 90) //dont let player shoot behind
            {
                FlipSprite();
            }
        }
        else {
            if (angle > -90 && angle < 90) //dont let player shoot behind
            {
                FlipSprite();
            }
        }

        return angle;
    }


    private float CalculateStickAngle() {
        float horizontalValue, verticalValue;

        // With the stick centred the aim falls back to straight ahead, 0° or 180°; pushing
        // Horizontal past 0.5 against the facing turns the character first, so in standing form
        // the check below finds no second flip needed.
        if (control.GetAxis("AimY") != 0 || control.GetAxis("AimX") != 0) {
            aiming = true;
            horizontalValue = control.GetAxis("AimX");
            verticalValue = control.GetAxis("AimY");
        }
        else {
            if (!PlayerBase.FacingRight && control.GetAxisRaw("Horizontal") > 0.5f) {
                FlipSprite();
                horizontalValue = 1;
            }
            else if (PlayerBase.FacingRight && control.GetAxisRaw("Horizontal") < -0.5f) {
                FlipSprite();
                horizontalValue = -1;
            }
            else {
                if (PlayerBase.FacingRight) {
                    horizontalValue = 1;
                }
                else {
                    horizontalValue = -1;
                }
            }

            verticalValue = 0;
            aiming = false;
        }

        angle = Mathf.Atan2(verticalValue, horizontalValue) * Mathf.Rad2Deg;


        // The crosshair shows only while the stick is deflected, and never in ball form.
        if (PlayerBase.IsBall == false) {
            crosshair.gameObject.SetActive(aiming);
        }
        else {
            crosshair.gameObject.SetActive(false);
        }

        if (PlayerBase.FacingRight) {
            if (angle < -90 || angle > 90) //dont let player shoot behind
            {
                FlipSprite();
            }
        }
        else {
            if (angle > -90 && angle < 90) //dont let player shoot behind
            {
                FlipSprite();
            }
        }

        return angle;
    }

    private void CheckIfShoot() {
        if (PlayerBase.IsBall == false) {
            // This flag stays false while the transform input is held after a transform press,
            // holding shots off until release.
            if (_player.PlayerTransformationController.TransformationCooldown == false) return;
            if (control.GetButton("Shoot")) {
                for (int i = 0; i < weaponLogic.Length; i++) {
                    if (weaponLogic[i].Check()) {
                        weaponLogic[i].Action();
                        _myAnimator.SetTrigger("Shooting");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Negates the root's x scale, gives each weapon holder the root's new scale as its local
    /// scale, and toggles FacingRight; it does nothing in ball form.
    /// </summary>
    public void FlipSprite() {
        if (PlayerBase.IsBall == false) {
            if (PlayerBase.FacingRight == false) {
                transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y,
                    transform.localScale.z);

                foreach (var weaponHolder in _weaponHolder) {
                    weaponHolder.transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y,
                        transform.localScale.z);
                }

                PlayerBase.FacingRight = true;
            }
            else {
                transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y,
                    transform.localScale.z);

                foreach (var weaponHolder in _weaponHolder) {
                    weaponHolder.transform.localScale = new Vector3(transform.localScale.x, transform.localScale.y,
                        transform.localScale.z);
                }

                PlayerBase.FacingRight = false;
            }
        }
    }
}
