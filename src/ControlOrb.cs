/*
 * Scripts the player character for a menu scene: it takes over the player found in the scene and
 * turns off its normal control components, then waits until the main menu is up. While the menu
 * stays up, it steps the player sideways and spins the ball each frame. Jumps and ball switches
 * are asked for by number through the two animation switchers. Once the menu closes, it stops the
 * jump, leaves the player in ball form and throws it up and to the left after half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ControlOrb : MonoBehaviour
{
    [SerializeField]
    private float jumpSpeed;

    public PlayerBase _player;
    private PlayerStandingController _playerStanding;
    private PlayerBallController _playerBall;
    private Aiming _shooting;
    private WeaponSwitching _weaponSwitching;
    private PlayerTransformationController _transController;
    private PlayerPartileController _particleHolder;
    private MainMenu _main;

    [SerializeField]
    private float axisRaw;
    [SerializeField]
    private float runSpeed;
    [SerializeField]
    private float rotationSpeed;
    private float posY;
    private GameObject _orb;
    private Animator _animator;

    [SerializeField]
    private bool _moving;
    private bool _rotating;

    /// <summary>
    /// Must find a MainMenu and a PlayerBase in the scene, since every later step reads them. The
    /// player's control, shooting, weapon and particle components are switched off so that only
    /// this script moves the player while the menu is shown.
    /// </summary>
    private void Awake()
    {
        _main = FindObjectOfType<MainMenu>();
        _player = FindObjectOfType<PlayerBase>();
        _orb = _player.gameObject;
        _playerStanding = _orb.GetComponent<PlayerStandingController>();
        _playerBall = _orb.GetComponent<PlayerBallController>();
        _shooting = _orb.GetComponent<Aiming>();
        _weaponSwitching = _orb.GetComponentInChildren<WeaponSwitching>();
        _transController = _orb.GetComponent<PlayerTransformationController>();
        _particleHolder = _player.GetComponent<PlayerPartileController>();

        // The player's starting height is the floor line that every jump and landing returns to.
        posY = _player.transform.position.y;
        _animator = _orb.GetComponent<Animator>();
        _rotating = false;

        _player.enabled = false;
        _playerStanding.enabled = false;
        _playerBall.enabled = false;
        _shooting.enabled = false;
        _weaponSwitching.enabled = false;
        _transController.enabled = false;
        _particleHolder.enabled = false;

        StartCoroutine("Act");
    }

    /// <summary>
    /// Polls every 0.1 s until the menu is up, then starts the movement loop once and marks the
    /// player grounded so the animator begins in its standing state.
    /// </summary>
    private IEnumerator Act()
    {
        while (!_main.MenuUp)
        {
            yield return new WaitForSeconds(0.1f);
        }

        StartCoroutine(MovementTracker());

        _player.Grounded = true;
        _animator.SetBool("Grounded", _player.Grounded);

        // Only keeps this coroutine alive while the menu is up; the movement loop stops it by name
        // when the menu closes.
        while (_main.MenuUp)
        {
            yield return new WaitForSeconds(2f);
        }
        yield return null;
    }

    /// <summary>
    /// Runs once per frame while the menu is up, reading _moving and _rotating as set by the
    /// animation switchers and ChangeBall.
    /// </summary>
    private IEnumerator MovementTracker()
    {
        while (_main.MenuUp)
        {
            if (_moving)
            {
                // Aims one axisRaw step sideways at the floor height and moves there at no more
                // than runSpeed units per second, so the player also settles back to posY while
                // walking.
                _player.transform.position = Vector3.MoveTowards(_player.transform.position, new Vector3(_player.transform.position.x + axisRaw, posY), runSpeed * Time.deltaTime);
            }
            if (_rotating)
            {
                _player.MyRigidBody.angularVelocity = rotationSpeed;
            }
            yield return new WaitForEndOfFrame();
        }

        // Both coroutines were started by name, so they can be stopped by name here; this cuts off
        // a jump that is still in progress.
        StopCoroutine("Act");
        StopCoroutine("Jump");

        // Either path ends in ball form with no scripted spin, so physics alone moves the player
        // from here.
        if (!PlayerBase.IsBall)
        {
            ChangeBall();
            _rotating = false;
        }
        else
        {
            _rotating = false;
        }

        yield return new WaitForSeconds(.5f);

        // Launch velocity is (-0.7, 1) × 50 = (-35, 50).
        _player.MyRigidBody.velocity = new Vector2(-.7f, 1f) * 20f * 2.5f;


        yield return null;
    }

    /// <summary>
    /// Flipping the x scale mirrors the sprite, and negating the step and spin keeps both moving
    /// the way the sprite now faces.
    /// </summary>
    public void ChangeDirection()
    {
        _player.transform.localScale = new Vector3 (-_player.transform.localScale.x, _player.transform.localScale.y, _player.transform.localScale.z);
        axisRaw = -axisRaw;
        rotationSpeed = -rotationSpeed;
    }

    #region Animation switchers

    /// <summary>
    /// 1 toggles ball form, 2 starts a jump, and any other value starts running.
    /// </summary>
    private void SwitchAnimation(int i)
    {
        switch (i)
        {
            case 1:
                ChangeBall();
                break;
            case 2:
                StartCoroutine("Jump");
                break;
            default:
                _moving = true;
                _animator.SetBool("Running", true);
                break;
        }
    }

    /// <summary>
    /// 2 only clears the Running animation and leaves _moving as it was; any value other than 1 or
    /// 2 stops the sideways movement as well.
    /// </summary>
    private void EndAnimation(int i)
    {
        switch (i)
        {
            case 1:
                ChangeBall();
                break;
            case 2:
                _animator.SetBool("Running", false);
                break;
            default:
                _moving = false;
                _animator.SetBool("Running", false);
                break;
        }
    }
    #endregion Animation switchers

    #region Coroutines

    private IEnumerator Jump()
    {

        _animator.SetTrigger("Jumping");

        _player.Grounded = false;
        _animator.SetBool("Grounded", _player.Grounded);

        float time = 0;

        // Rises toward posY + 5 at 8 units/s for about 0.75 s; 8 × 0.75 = 6 is more than 5, so the
        // player can reach the top before the time runs out and then waits there.
        while (time <= 0.75f)
        {
            _player.transform.position = Vector3.MoveTowards(_player.transform.position, new Vector3(_player.transform.position.x, posY + 5), 8 * Time.deltaTime);
            time += Time.deltaTime;
            yield return null;
        }

        // MoveTowards lands exactly on its target, so this exact comparison does end once the
        // player is back at posY.
        while (_player.transform.position.y != posY)
        {
               _player.transform.position = Vector3.MoveTowards (_player.transform.position, new Vector3(_player.transform.position.x, posY), 8 * Time.deltaTime);
            if(_player.MyBoxCollider.IsTouchingLayers(LayerMask.GetMask(new string[] { "Ground" })))
            {
                _player.Grounded = true;
            }
            yield return null;
        }

        _animator.SetBool("Grounded", _player.Grounded);

        yield return null;
    }

    private IEnumerator ToFloor() // adjust player's position to Y level
    {
        while (_player.transform.position.y != posY)
        {
            _player.transform.position = Vector3.MoveTowards(_player.transform.position, new Vector3(_player.transform.position.x, posY), 5 * Time.deltaTime);
            if (_player.MyBoxCollider.IsTouchingLayers(LayerMask.GetMask(new string[] { "Ground" })))
            {
                _player.Grounded = true;
            }
            yield return null;
        }
    }

    #endregion Coroutines

    /// <summary>
    /// Flips the shared static IsBall and makes the colliders, rotation freeze and kinematic flag
    /// match it. _rotating is toggled along with it, so the spin only lines up with ball form if
    /// both start in step.
    /// </summary>
    private void ChangeBall() // change to/from ball with animation
    {
        PlayerBase.IsBall = !PlayerBase.IsBall;
        _player.MyAnimator.SetBool("Running", false);
        _player.transform.rotation = Quaternion.Euler(0, 0, 0);
        _animator.SetBool("isBall", PlayerBase.IsBall);
        _player.MyBoxCollider.enabled = !PlayerBase.IsBall;
        _player.MyBallCollider.enabled = PlayerBase.IsBall;
        _rotating = !_rotating;
        _player.MyBoxCollider.enabled = !PlayerBase.IsBall;
        _player.MyRigidBody.freezeRotation = !PlayerBase.IsBall;

        _player.PlayerBallController._currentMaterial = 0;
        _player.PlayerBallController.UpdatePhysicsMaterial();
        _player.PlayerBallController._dragEnded = false;
        _player.PlayerBallController._arrow.gameObject.SetActive(false);
        _player.MyRigidBody.isKinematic = !PlayerBase.IsBall;


        // Carries the current velocity across, so the player keeps its momentum in the new form:
        // into the rigidbody when becoming a ball, back to the standing controller when leaving
        // ball form.
        if (PlayerBase.IsBall)
        {
            _player.MyRigidBody.velocity = _player.PlayerStandingController.velocity;
            _player.PlayerStandingController.velocity = Vector3.zero;
            _player.PlayerStandingController.Collisions.Reset();
        }
        else
        {
            _player.PlayerStandingController.velocity = _player.MyRigidBody.velocity;
            _player.MyRigidBody.velocity = Vector2.zero;
            // Lifts the standing player one unit, and ToFloor below then lowers it back to posY.
            _player.transform.Translate(Vector3.up, Space.World);
        }

        StartCoroutine(ToFloor()); //Coroutines seem to be the main way to use timer.
    }
}
