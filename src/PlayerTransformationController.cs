/*
 * Switches the player between a standing form, moved by the kinematic standing controller, and a
 * ball form driven by the rigidbody, when the Transform button or trigger is pressed. ChangeForm,
 * called from outside, uses TransformationCooldown as a press latch: a handled press clears it and
 * releasing the input sets it again, and Aiming holds off shooting while it is clear.
 * CheckIfEnoughSpace probes for Ground around the body and sets the space flags. It refuses to
 * leave ball form when neither the pair above nor the pair below is clear. When leaving ball form,
 * the flags then nudge the body clear of floors, ceilings and walls.
 */
using System.Collections;
using Rewired;
using UnityEngine;

public class PlayerTransformationController : MonoBehaviour {
    [HideInInspector]
    public bool TransformationCooldown = true;

    private Player control;
    private bool init;
    private bool spaceBelowLeft;
    private bool spaceBelowRight;
    private bool spaceAboveLeft;
    private bool spaceAboveRight;
    private bool spaceRight;
    private bool spaceLeft;

    private PlayerBase _player;

    private ChargeJump _chargeJump;

    private void Awake() {
        _player = GetComponent<PlayerBase>();
        _chargeJump = GetComponentInChildren<ChargeJump>();

        // StartCoroutine runs the coroutine up to its first yield at once, and the loop sets init
        // before yielding, so control is assigned during Awake and the loop body runs once.
        StartCoroutine(InitControl());
    }

    private IEnumerator InitControl() {
        while (init == false) {
            control = ReInput.players.GetPlayer(0);
            init = true;
            yield return null;
        }
    }

    public void ChangeForm()
    {
        // Approximately(axis, 1) treats a fully pulled analog trigger as a press.
        if (control.GetButtonDown("Transform") || Mathf.Approximately(control.GetAxis("Transform"), 1)) {
            if (TransformationCooldown == true) {
                // The latch is cleared before any refusal, so a press blocked by a charging jump
                // or by missing space is still used up until release.
                TransformationCooldown = false;

                if (!_chargeJump.canChangeForm) //prevents player from changing forms when charging jump
                {
                    return;
                }

                // The space check runs in both forms but refuses only when leaving ball form; its
                // cancel and shield side effects come with every accepted change.
                if (!CheckIfEnoughSpace() &&
                    PlayerBase.IsBall) //return if not enough space for character and isball=true for player
                {
                    _player.PlayerAudioController.PlayTransformErrorSound();

                    return;
                }

                // From here IsBall holds the form being entered, which every call below sees.
                PlayerBase.IsBall = !PlayerBase.IsBall;
                _player.MyAnimator.SetBool("isBall", PlayerBase.IsBall);

                // Zeroes the z roll the ball picked up while rolling.
                transform.rotation = Quaternion.Euler(0, 0, 0);

                _player.MyBoxCollider.enabled = !PlayerBase.IsBall;
                _player.MyBallCollider.enabled = PlayerBase.IsBall;

                StartCoroutine(DisableCollider());
                _player.MyRigidBody.freezeRotation = PlayerBase.IsBall == false;

                _player.PlayerBallController._currentMaterial = 0;
                _player.PlayerBallController.UpdatePhysicsMaterial();

                _player.PlayerBallController._dragEnded = false;
                _player.PlayerBallController._arrow.gameObject.SetActive(false);

                // Called after the toggle, so it only has an effect when entering standing form;
                // FlipSprite does nothing in ball form.
                GetComponent<Aiming>().FlipSprite();

                // Kinematic while standing, so only the standing controller's Translate moves the
                // body; in ball form physics drives it.
                _player.MyRigidBody.isKinematic = PlayerBase
                    .IsBall == false;

                if (PlayerBase.IsBall == true) {
                    // Entering ball form hands the standing velocity, in units per second, to the
                    // rigidbody and clears standing velocity and collision flags.
                    _player.MyRigidBody.velocity = _player.PlayerStandingController.velocity;
                    
                    _player.PlayerStandingController.velocity = Vector2.zero;
                    
                    _player.PlayerStandingController.Collisions.Reset();

                    _player.PlayerAudioController.PlayTransformToWalkSound();
                }
                else {
                    _player.PlayerAudioController.PlayTransformToBallSound();

                    // Every accepted exit from ball form fits one of these three branches, since a
                    // refusal happens when neither pair is fully clear. Room both ways lifts the
                    // body 0.4 and keeps its velocity; room only above lifts 0.4 and drops upward
                    // speed; room only below moves down 0.4 and drops downward speed.
                    if (spaceAboveLeft && spaceAboveRight && spaceBelowLeft && spaceBelowRight) {
                        _player.PlayerStandingController.velocity = _player.MyRigidBody.velocity;

                        _player.MyRigidBody.velocity = Vector2.zero;
                        transform.Translate(Vector3.up * 0.4f);
                    }
                    else if (spaceAboveRight && spaceAboveLeft) {
                        if (_player.MyRigidBody.velocity.y > 0) {
                            _player.PlayerStandingController.velocity =
                                new Vector2(_player.MyRigidBody.velocity.x, 0);
                        }
                        else {
                            _player.PlayerStandingController.velocity = _player.MyRigidBody.velocity;
                        }

                        _player.MyRigidBody.velocity = Vector2.zero;
                        transform.Translate(Vector3.up * 0.4f);
                    }
                    else if (spaceBelowLeft && spaceBelowRight) {
                        if (_player.MyRigidBody.velocity.y < 0) {
                            _player.PlayerStandingController.velocity =
                                new Vector2(_player.MyRigidBody.velocity.x, 0);
                        }
                        else {
                            _player.PlayerStandingController.velocity = _player.MyRigidBody.velocity;
                        }

                        _player.MyRigidBody.velocity = Vector2.zero;
                        transform.Translate(Vector3.down * 0.4f);
                    }

                    //side space
                    if (!spaceRight) {
                        if (_player.PlayerStandingController.velocity.x > 0) {
                            transform.Translate(Vector3.left * 0.4f);
                            _player.PlayerStandingController.velocity =
                                new Vector2(0, _player.PlayerStandingController.velocity.y);
                        }
                    }
                    else {
                        if (spaceLeft == false && _player.PlayerStandingController.velocity.x < 0) {
                            transform.Translate(Vector3.right * 0.4f);
                            _player.PlayerStandingController.velocity =
                                new Vector2(0, _player.PlayerStandingController.velocity.y);
                        }
                    }
                }
            }
        }

        // Approximately(axis, 0) holds whenever the trigger is at rest, so the latch re-arms on
        // any such frame, not only on the release itself.
        if (control.GetButtonUp("Transform") || Mathf.Approximately(control.GetAxis("Transform"), 0)) {
            if (TransformationCooldown == false) TransformationCooldown = true;
        }
    }

    /// <summary>
    /// Casts rays 1 unit up, down, right and left from points offset 0.15 units, and sets the space
    /// flags. Returns false only in ball form when both the up and down directions are blocked.
    /// </summary>
    bool CheckIfEnoughSpace() {
        // No layer mask is given, so every collider on the ray is returned, but only those tagged
        // Ground block; an empty result leaves the direction open.
        RaycastHit2D[] hitsUpRight = Physics2D.RaycastAll(transform.position + new Vector3(0.15f, 0),
            Vector2.up, 1f);
        if (hitsUpRight.Length != 0) {
            // Each flag is cleared by the first hit tagged "Ground", whatever else the ray meets.
            foreach (var hit in hitsUpRight) {
                if (hit.transform.CompareTag("Ground")) {
                    spaceAboveRight = false;
                    break;
                }
                else {
                    spaceAboveRight = true;
                }
            }
        }
        else {
            spaceAboveRight = true;
        }

        RaycastHit2D[] hitsUpLeft = Physics2D.RaycastAll(transform.position + new Vector3(-0.15f, 0,
            0), Vector2.up, 1f);
        if (hitsUpLeft.Length != 0) {
            foreach (var hit in hitsUpLeft) {
                if (hit.transform.CompareTag("Ground")) {
                    spaceAboveLeft = false;
                    break;
                }
                else {
                    spaceAboveLeft = true;
                }
            }
        }
        else {
            spaceAboveLeft = true;
        }

        RaycastHit2D[] hitsDownRight = Physics2D.RaycastAll(transform.position + new Vector3(0.15f, 0, 0),
            Vector2.down, 1f);
        if (hitsDownRight.Length != 0) {
            foreach (var hit in hitsDownRight) {
                if (hit.transform.CompareTag("Ground")) {
                    spaceBelowRight = false;
                    break;
                }
                else {
                    spaceBelowRight = true;
                }
            }
        }
        else {
            spaceBelowRight = true;
        }

        RaycastHit2D[] hitsDownLeft = Physics2D.RaycastAll(transform.position + new Vector3(-0.15f, 0,
            0), Vector2.down, 1f);
        if (hitsDownLeft.Length != 0) {
            foreach (var hit in hitsDownLeft) {
                if (hit.transform.CompareTag("Ground")) {
                    spaceBelowLeft = false;
                    break;
                }
                else {
                    spaceBelowLeft = true;
                }
            }
        }
        else {
            spaceBelowLeft = true;
        }

        // Right and left each use two rays, at +0.15 and -0.15 in height; a side is open only
        // when both rays are.
        RaycastHit2D[] hitsRight = Physics2D.RaycastAll(transform.position + new Vector3(0, 0.15f, 0),
            Vector2.right, 1f);
        if (hitsRight.Length != 0) {
            foreach (var hit in hitsRight) {
                if (hit.transform.CompareTag("Ground")) {
                    spaceRight = false;
                    break;
                }
                else {
                    spaceRight = true;
                }
            }
        }
        else {
            spaceRight = true;
        }

        // Keeps the upper ray's result before the lower ray overwrites spaceRight; the AND then
        // needs both, so upper open and lower blocked gives false.
        bool spaceRightUpper = spaceRight;
        RaycastHit2D[] hitsRightLower = Physics2D.RaycastAll(transform.position + new Vector3(0, -0.15f, 0),
            Vector2.right, 1f);
        if (hitsRightLower.Length != 0) {
            foreach (var hit in hitsRightLower) {
                if (hit.transform.CompareTag("Ground")) {
                    spaceRight = false;
                    break;
                }
                else {
                    spaceRight = true;
                }
            }
        }
        else {
            spaceRight = true;
        }
        spaceRight &= spaceRightUpper;

        RaycastHit2D[] hitsLeft = Physics2D.RaycastAll(transform.position + new Vector3(0, 0.15f, 0),
            Vector2.left, 1f);
        if (hitsLeft.Length != 0) {
            foreach (var hit in hitsLeft) {
                if (hit.transform.CompareTag("Ground")) {
                    spaceLeft = false;
                    break;
                }
                else {
                    spaceLeft = true;
                }
            }
        }
        else {
            spaceLeft = true;
        }

        bool spaceLeftUpper = spaceLeft;
        RaycastHit2D[] hitsLeftLower = Physics2D.RaycastAll(transform.position + new Vector3(0, -0.15f, 0),
            Vector2.left, 1f);
        if (hitsLeftLower.Length != 0) {
            foreach (var hit in hitsLeftLower) {
                if (hit.transform.CompareTag("Ground")) {
                    spaceLeft = false;
                    break;
                }
                else {
                    spaceLeft = true;
                }
            }
        }
        else {
            spaceLeft = true;
        }
        spaceLeft &= spaceLeftUpper;

        // Example: in ball form, Ground 0.5 above the right probe, nothing above the left one and
        // Ground below both leaves neither pair fully clear, so the change is refused with a
        // magenta flash.
        if (PlayerBase.IsBall && (!spaceAboveLeft || !spaceAboveRight) && (!spaceBelowLeft || !spaceBelowRight)) {
            StartCoroutine(_player.Flash(Color.magenta));
            return false;
        }

        _chargeJump.CancelAbility();

        _player.EnergyShieldToggle();

        return true;
    }


    private void OnDrawGizmosSelected() {
        // Draws only the two upward probes, 1 unit long, when the object is selected in the
        // editor.
        Gizmos.DrawLine(transform.position + new Vector3(0.15f, 0), transform.position + new Vector3(0.15f, 1));
        Gizmos.DrawLine(transform.position + new Vector3(-0.15f, 0), transform.position + new Vector3(-0.15f, 1));
    }

    private IEnumerator DisableCollider() {
        yield return new WaitForSeconds(0.3f);
    }

    private IEnumerator ChangeCooldown() {
        TransformationCooldown = false;
        yield return new WaitForSeconds(0.3f);
        TransformationCooldown = true;
    }
}
