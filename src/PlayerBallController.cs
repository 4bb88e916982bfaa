/*
 * Runs the player while in ball form: rolling from horizontal input, and aiming and launching
 * either by mouse drag or by aim stick, depending on the "Gamepad" preference. PlayerBase calls
 * MoveAsBall and LaunchAsBall on each FixedUpdate while IsBall is set, and calls UpdateArrow on
 * each Update. A launch sets the velocity opposite the arrow's pointing direction and switches the
 * ball collider to the last entry of afterCollisionMaterial. Each later collision plays a bounce
 * sound and an impact effect and steps that index down by one until it reaches 0. Input comes from
 * Rewired player 0, which is fetched by a coroutine started in Awake.
 */
using Rewired;
using System.Collections;
using UnityEngine;
using static Utility;

public class PlayerBallController : MonoBehaviour
{
    private Player control;
    private bool init;
    private PlayerBase _player;
    private Camera _main;
    private ChargeJump _chargeJump;
    /// <summary>
    /// Holds a prefab until Awake replaces it with a scene instance that marks the mouse in world
    /// space.
    /// </summary>
    [SerializeField] private GameObject _mousePosition;
    /// <summary>
    /// Also replaced in Awake by an instance; it starts hidden and PlayerBase hides it on death.
    /// </summary>
    [SerializeField] public GameObject _arrow;
    private SpriteRenderer _dragEndRenderer;

    [SerializeField] private float _launchSpeed;
    Vector3 _location;
    private bool _startIsSet;
    public bool _dragEnded;

    /// <summary>
    /// Angular velocity in degrees per second at full horizontal input; an input of 0.5 gives 3500.
    /// </summary>
    [SerializeField] private int rotationSpeed = 7000;
    private bool aiming;
    public bool invert, gamepad;

    /// <summary>
    /// x and y hold the stick values after the inversion step, while angle and mouseAngle are arrow
    /// rotations in degrees that are kept between frames and used by the next launch.
    /// </summary>
    [SerializeField] private float x, y, angle, mouseAngle;

    /// <summary>
    /// Must hold at least one material, since a launch indexes Length - 1. With three entries, a
    /// launch selects index 2, and bounces then select 1 and then 0. Later bounces leave it at 0.
    /// </summary>
    [SerializeField] PhysicsMaterial2D[] afterCollisionMaterial;
    [HideInInspector] public int _currentMaterial;
    public LayerMask maskBouncable, maskEnemy, maskGround;
    private void Awake()
    {
        _player = GetComponent<PlayerBase>();
        _chargeJump = GetComponentInChildren<ChargeJump>();
        _arrow = Instantiate(_arrow, new Vector3(0, 0, 0), Quaternion.identity);
        _mousePosition = Instantiate(_mousePosition, new Vector3(0, 0, 0), Quaternion.identity);
        _arrow.gameObject.SetActive(false);

        // Overwrites any inspector values. maskBouncable counts enemies as well as ground, both
        // for the stick launch check and for PlayerBase's grounded test.
        maskBouncable = LayerMask.GetMask("Ground", "Enemy");
        maskEnemy = LayerMask.GetMask("Enemy");
        maskGround = LayerMask.GetMask("Ground");
        StartCoroutine(InitControl());

    }

    private void Start()
    {
        
        _main = Camera.main;
    }

    /// <summary>
    /// The body runs once: it sets init before the first yield, so control and the preferences are
    /// assigned synchronously inside Awake.
    /// </summary>
    IEnumerator InitControl()
    {
        while (!init)
        {
            control = ReInput.players.GetPlayer(0);
            // Preferences are stored as ints, and any nonzero value reads as true.
            invert = System.Convert.ToBoolean(PlayerPrefs.GetInt("invertStick", 0));
            gamepad = System.Convert.ToBoolean(PlayerPrefs.GetInt("Gamepad", 0));
            init = true;
            yield return null;
        }
    }

    /// <summary>
    /// Reacts only while bounce materials remain after a launch. The effect is placed at the
    /// average of the contact points and normals, so contacts at (0,0) and (2,0) give a position of
    /// (1,0).
    /// </summary>
    private void OnCollisionEnter2D(Collision2D other)
    {
        if (_currentMaterial > 0)
        {
            _player.PlayerAudioController.PlayBounceSound();
            ContactPoint2D[] contacts = new ContactPoint2D[other.contactCount];
            other.GetContacts(contacts);

            Vector2 position = new Vector2();
            Vector2 normal = new Vector2();

            foreach (var item in contacts)
            {
                position += item.point;
                normal += item.normal;
            }
            // The averaged normal is not normalized; PlayImpactEffect uses only its direction.
            normal /= other.contactCount;
            position /= other.contactCount;

            _player.PlayerParticleController.PlayImpactEffect(position, normal);

            _currentMaterial--;
            UpdatePhysicsMaterial();
        }
    }
    public void UpdatePhysicsMaterial()
    {
        _player.MyBallCollider.sharedMaterial = afterCollisionMaterial[_currentMaterial];
    }


    /// <summary>
    /// While ChargeJump is casting, the arrow is hidden and no drag input is read, so a pending
    /// drag waits until casting ends.
    /// </summary>
    public void LaunchAsBall()
    {
        if (_chargeJump.casting)
        {
            _arrow.gameObject.SetActive(false);
        }
        else
        {
            if (!gamepad)
            {
                MouseDrag();
            }
            else
            {
                StickDrag();
            }
            UpdateArrow();
        }
    }
    /// <summary>
    /// Holding Shoot aims and marks a pending launch in _dragEnded. The launch fires on the first
    /// step where the button is up and Grounded is true. Because the final else does not clear
    /// _dragEnded, a release made in the air still launches once the ball is grounded again.
    /// </summary>
    private void MouseDrag()
    {
        if (control.GetButton("Shoot"))
        {
            if (!_startIsSet)
            {
                _startIsSet = true;
            }

            // The mouse and the player are compared on screen, so the threshold is 15 pixels.
            _location = Input.mousePosition;
            _location.z = 0.0f;
            // The cursor object has no parent, so its local position is its world position.
            _mousePosition.transform.localPosition = _main.ScreenToWorldPoint(_location);
            // Inside the 15-pixel radius the arrow hides, but the drag stays pending, so a release
            // there launches along the last mouseAngle.
            if (Vector2.Distance(_location, _main.WorldToScreenPoint(this.transform.position)) > 15)
            {
                _arrow.gameObject.SetActive(true);
                _arrow.transform.position = this.transform.position;
                mouseAngle = CalculateAngle(_mousePosition.transform, _arrow.transform);
                _arrow.transform.rotation = Quaternion.Euler(0, 0, mouseAngle);
            }
            else
            {
                _arrow.gameObject.SetActive(false);
            }
            _dragEnded = true;
        }
        else if (_dragEnded && _player.Grounded)
        {
            _dragEnded = false;
            _startIsSet = false;
            LaunchBall();
            _arrow.gameObject.SetActive(false);
        }
        else
        {
            _startIsSet = false;
        }
    }
    /// <summary>
    /// The stick uses hysteresis. Any axis beyond 0.65 keeps the drag pending, but the arrow and
    /// x/y update only beyond 0.75. With AimX at 0.7 the drag stays pending and the previous aim is
    /// kept. Releasing the stick while touching ground or an enemy launches only if an aim was
    /// taken.
    /// </summary>
    private void StickDrag()
    {
        float armThreshold = 0.65f;
        float negativeArmThreshold = -armThreshold;
        if (control.GetAxis("AimY") < negativeArmThreshold || control.GetAxis("AimY") > armThreshold || control.GetAxis("AimX") < negativeArmThreshold || control.GetAxis("AimX") > armThreshold)
        {
            float aimMargin = 0.1f;
            if (control.GetAxis("AimY") > armThreshold + aimMargin || control.GetAxis("AimY") < negativeArmThreshold - aimMargin || control.GetAxis("AimX") < negativeArmThreshold - aimMargin || control.GetAxis("AimX") > armThreshold + aimMargin)
            {
                _arrow.gameObject.SetActive(true);
                _arrow.transform.position = this.transform.position;
                x = control.GetAxis("AimX");
                y = control.GetAxis("AimY");
                // In the default mode the stick values are negated, so the arrow points away from
                // the stick. StickLaunchBall negates them again, so the ball flies in the
                // direction the stick was pushed.
                if (!invert)
                {
                    x = -x;
                    y = -y;
                }
                angle = Mathf.Atan2(y, x) * Mathf.Rad2Deg;
                _arrow.transform.rotation = Quaternion.Euler(0, 0, angle);
                aiming = true;
            }
            _dragEnded = true;

        }
        else if (_dragEnded && _player.MyBallCollider.IsTouchingLayers(maskBouncable))
        {
            _dragEnded = false;
            _startIsSet = false;
            if (aiming)
            {
                StickLaunchBall();
                aiming = false;
            }
            _arrow.gameObject.SetActive(false);
        }
        else
        {
            _startIsSet = false;
        }
    }
    /// <summary>
    /// The direction is the arrow's local right axis, and the ball is sent the opposite way. For
    /// example, a mouseAngle of 90 gives a direction of (0,1) and a velocity of (0,-_launchSpeed).
    /// </summary>
    private void LaunchBall()
    {
        Vector2 direction = Quaternion.AngleAxis(mouseAngle, Vector3.forward) * Vector3.right;
        direction.Normalize();
        _player.PlayerAudioController.PlayLaunchSound(0);

        // Resets the bounce budget to its maximum, so each launch restarts the count of bouncy
        // materials.
        _currentMaterial = afterCollisionMaterial.Length - 1;
        UpdatePhysicsMaterial();

        _player.MyRigidBody.velocity = Vector2.zero;
        _player.MyRigidBody.velocity = new Vector2(-direction.x, -direction.y) * _launchSpeed;
    }
    void StickLaunchBall()
    {
        _player.PlayerAudioController.PlayLaunchSound(0);

        _currentMaterial = afterCollisionMaterial.Length - 1;
        UpdatePhysicsMaterial();

        // Normalizing makes the speed independent of how far the stick is tilted, and stick
        // launches are 10% faster than mouse launches.
        _player.MyRigidBody.velocity = new Vector2(-x, -y).normalized * (_launchSpeed * 1.1f);
    }

    public void UpdateArrow()
    {
        _arrow.transform.position = this.transform.position;
    }

    /// <summary>
    /// The axis is negated before use. A positive result sets the x scale to 1 and the static
    /// FacingRight to true, a negative one sets -1 and false, and zero changes neither. The x scale
    /// is forced to exactly ±1.
    /// </summary>
    public void MoveAsBall()
    {
        float horizontal = control.GetAxis("Horizontal") * -1;
        if (!PlayerBase.FacingRight && horizontal > 0)
        {
            this.transform.localScale = new Vector3(1, this.transform.localScale.y, this.transform.localScale.z);
            PlayerBase.FacingRight = true;
        }
        else if (PlayerBase.FacingRight && horizontal < 0)
        {
            this.transform.localScale = new Vector3(-1, this.transform.localScale.y, this.transform.localScale.z);
            PlayerBase.FacingRight = false;
        }

        // Spin is set directly every physics step, so with no input the angular velocity becomes
        // 0.
        _player.MyRigidBody.angularVelocity = rotationSpeed * horizontal;
    }

    /// <summary>
    /// Rereads the stored preferences, for example after a settings change, and passes the refresh
    /// on to ChargeJump.
    /// </summary>
    public void UpdateInputs()
    {
        invert = System.Convert.ToBoolean(PlayerPrefs.GetInt("invertStick", 0));
        gamepad = System.Convert.ToBoolean(PlayerPrefs.GetInt("Gamepad", 0));
        _chargeJump.UpdateInputs();
    }
}
