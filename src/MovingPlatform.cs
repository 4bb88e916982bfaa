/*
 * Moves a platform through world-space waypoints and carries the player along with it. Each frame
 * the platform first casts rays from its edges to find passengers. Those it pushes are moved
 * before the platform and those riding on top after it. It then steps toward the next waypoint
 * and, once elapsed time times speed covers the leg length, chooses the following waypoint by the
 * loop, ping-pong or one-way rule. The ray setup and raycastOrigins come from the
 * RaycastController base.
 */
using System.Collections.Generic;
using UnityEngine;

public class MovingPlatform : RaycastController 
{
    private struct PassengerMovement
    {
        public Transform TransformPassenger;
        public Vector3 Velocity;
        public bool StandingOnPlatform;
        public bool MoveBeforePlatform;

        public PassengerMovement(Transform _transform, Vector3 _velocity, bool _standingOnPlatform, bool _moveBeforePlatform)
        {
            TransformPassenger = _transform;
            Velocity = _velocity;
            StandingOnPlatform = _standingOnPlatform;
            MoveBeforePlatform = _moveBeforePlatform;
        }
    }

    public enum MoveType { PingPong, Loop, OneWay}
    public MoveType MovementType;
    public float MovingSpeed;
    [SerializeField] private bool onlyWorksOnce;

    [Tooltip("Platform will always start at the 0th waypoint")]
    public Vector3[] Waypoints;
    private Vector3[] globalWaypoints;

    private Vector3 _nextTarget;
    private int _nextTargetIndex;
    private Vector3 _thisTarget;
    private bool PingPongDirForward = true; // if PingPong reach the edge, change direction 

    private LayerMask PassengerMask;
    private float startTime;
    private float journeyLength;

    List<PassengerMovement> passengerMovement;
    Dictionary<Transform, PlayerStandingController> passengerDictionary = new Dictionary<Transform, PlayerStandingController>();

    /// <summary>
    /// Needs at least two waypoints, because index 1 is read here. The inspector offsets are added
    /// to the starting position once, so later movement of the platform does not shift the route.
    /// </summary>
    private void Awake()
    {
        base.Awake();
        PassengerMask = LayerMask.GetMask("Player"); // we set player on the mask

        globalWaypoints = new Vector3[Waypoints.Length];

        for (int i = 0; i < Waypoints.Length; i++)
        {
            globalWaypoints[i] = Waypoints[i] + transform.position; // because the transform.localPosition has been changed by Unity, we have to change the global waypoints ourselves
        }

        _thisTarget = globalWaypoints[0];

        transform.position = globalWaypoints[0];
        _nextTarget = globalWaypoints[1];
        _nextTargetIndex = 1;
        // start travel

        if (System.Math.Abs(MovingSpeed) > 0.1f)
        {
            CalculateDistanceToNextPoint();
        }
    }

    /// <summary>
    /// Restarts the leg timer and measures from the current position, so Update's progress fraction
    /// starts from zero again.
    /// </summary>
    private void CalculateDistanceToNextPoint()
    {
        startTime = Time.time;
        journeyLength = Vector3.Distance(transform.position, _nextTarget);
    }

    private void Update()
    {
        UpdateRaycastOrigins();

        // The fraction is time-based rather than position-based, e.g. a 4-unit leg at speed 2
        // counts as finished after about 2 s.
        float distCovered = (Time.time - startTime) * MovingSpeed;
        float fractionOfJourney = distCovered / journeyLength;

        Vector3 velocity = (_nextTarget - _thisTarget).normalized * MovingSpeed * Time.deltaTime;

        // Rebuilds passengerMovement for this frame; MovePassengers reads that list, so this call
        // has to come first.
        CalculatePassengerMovement(velocity);

        // Pushed passengers move out of the way before the platform moves, and riders move after
        // it, so that neither ends up inside the platform.
        MovePassengers(true);
        transform.Translate(velocity);
        MovePassengers(false);

        if (fractionOfJourney > 0.9999f)
        {
            if (!onlyWorksOnce)
            {
                FindNextTarget();
            }

            else { MovingSpeed = 0; }
        }
    }

    /// <summary>
    /// All three modes keep the index in range before it is read below.
    /// </summary>
    private void FindNextTarget() // switching to reached waypoint
    {
        switch (MovementType)
        {
            case MoveType.Loop:
                _thisTarget = _nextTarget;
                _nextTargetIndex++;

                if (_nextTargetIndex == globalWaypoints.Length)
                {
                    _nextTargetIndex = 0;
                }
                break;

            case MoveType.PingPong:
                _thisTarget = _nextTarget;

                if (PingPongDirForward)
                {
                    _nextTargetIndex++;
                }

                else
                {
                    _nextTargetIndex--;
                }

                // Example with three waypoints: moving forward, the index reaches 3, is set to 1
                // and the direction turns back; moving backward it reaches -1, is set to 1 and the
                // direction turns forward again.
                if (_nextTargetIndex == globalWaypoints.Length)
                {
                    _nextTargetIndex = globalWaypoints.Length - 2;
                    PingPongDirForward = !PingPongDirForward;
                }

                else if (_nextTargetIndex == -1)
                {
                    _nextTargetIndex = 1;
                    PingPongDirForward = !PingPongDirForward;
                }

                break;

            case MoveType.OneWay:

                _thisTarget = _nextTarget;
                _nextTargetIndex++;

                // Instead of turning around, the platform jumps back to waypoint 0 and sets out
                // for waypoint 1 again.
                if(_nextTargetIndex == globalWaypoints.Length)
                {
                    transform.position = globalWaypoints[0];
                    _thisTarget = globalWaypoints[0];
                    _nextTargetIndex = 1;
                }

                break;
        }

        _nextTarget = globalWaypoints[_nextTargetIndex];
        CalculateDistanceToNextPoint();
    }

    /// <summary>
    /// Setting the speed it already has does nothing. A new speed restarts the leg timer from where
    /// the platform is, so the time-based progress is not skewed by the old speed.
    /// </summary>
    public void SetSpeed(float newSpeed)
    {
        if (MovingSpeed != newSpeed)
        {
            MovingSpeed = newSpeed;
            CalculateDistanceToNextPoint();
        }
    }

    /// <summary>
    /// Finds each passenger's PlayerStandingController once and keeps it in a cache. In ball form
    /// the transform is moved directly, without going through that controller.
    /// </summary>
    void MovePassengers(bool beforeMovePlatform)
    {
        foreach (PassengerMovement passenger in passengerMovement )
        {
            if (!passengerDictionary.ContainsKey(passenger.TransformPassenger))
            {
                passengerDictionary.Add(passenger.TransformPassenger, passenger.TransformPassenger.GetComponent<PlayerStandingController>());
            }

            if (passenger.MoveBeforePlatform == beforeMovePlatform)
            {
                if (!PlayerBase.IsBall)
                {
                    passengerDictionary[passenger.TransformPassenger].Move(passenger.Velocity, passenger.StandingOnPlatform);
                }
                else
                {
                    passenger.TransformPassenger.Translate(passenger.Velocity, Space.World);
                }
            }
        }
    }

    void CalculatePassengerMovement(Vector3 velocity)
    {
        // Each transform is moved at most once per frame; the vertical pass claims a hit first,
        // then the horizontal pass, then the riders-on-top pass.
        HashSet<Transform> movedPassengers = new HashSet<Transform>();
        passengerMovement = new List<PassengerMovement>();

        // Mathf.Sign gives 1 for zero, so a platform that is not moving vertically counts as
        // moving up here; the third pass below checks velocity.y == 0 for that case.
        float directionX = Mathf.Sign(velocity.x);
        float directionY = Mathf.Sign(velocity.y);

        // vertical movement

        if (velocity.y != 0)
        {
            float rayLength = Mathf.Abs(velocity.y) + skinWidth;

            for (int i = 0; i < VerticalRayCount; i++)
            {
                Vector2 rayOrigin = (directionY == -1) ? raycastOrigins.BottomLeft : raycastOrigins.TopLeft;
                rayOrigin += Vector2.right * (VerticalRaySpacing * i);
                RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.up * directionY, rayLength, PassengerMask);

                if (hit && !movedPassengers.Contains(hit.transform))
                {
                    movedPassengers.Add(hit.transform);
                    float pushX = (directionY == 1) ? velocity.x : 0f; // push player from 0f to velocity.x on x axis if moving up
                    // Pushes only as far as the platform would cut into the passenger, e.g. moving
                    // up 0.2 with a hit at distance 0.05 and skinWidth 0.015 gives 0.2 - 0.035 =
                    // 0.165.
                    float pushY = velocity.y - (hit.distance - skinWidth) * directionY;

                    // Only a passenger pushed upward counts as standing on the platform.
                    passengerMovement.Add(new PassengerMovement(hit.transform, new Vector3 (pushX, pushY), directionY == 1, true));
                }
            }
        }

        if (velocity.x != 0)
        {
            float rayLength = Mathf.Abs(velocity.x) + skinWidth;

            for (int i = 0; i < HorizontalRayCount; i++)
            {
                Vector2 rayOrigin = ( directionX == -1 ) ? raycastOrigins.BottomLeft : raycastOrigins.BottomRight;
                rayOrigin += Vector2.up * (HorizontalRaySpacing * i);
                RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.right * directionX, rayLength, PassengerMask);
                if (hit && !movedPassengers.Contains(hit.transform))
                {
                    movedPassengers.Add(hit.transform);
                    float pushX = velocity.x - (hit.distance - skinWidth) * directionX;
                    float pushY = -0.015f;

                    passengerMovement.Add(new PassengerMovement(hit.transform, new Vector3(pushX, pushY), false, true));
                }
            }
        }
        // horizontally or downward on platform moving
        if (directionY == -1 || (velocity.y == 0 && velocity.x != 0))
        { 
            // A short upward probe from the top edge finds passengers resting on the platform when
            // it moves down or only sideways, since the passes above would miss them.
            float rayLength = 0.03f;

            for (int i = 0; i < VerticalRayCount; i++)
            {
                Vector2 rayOrigin = raycastOrigins.TopLeft + Vector2.right * (VerticalRaySpacing * i);

                RaycastHit2D hit = Physics2D.Raycast(rayOrigin, Vector2.up, rayLength, PassengerMask);
                Debug.DrawRay(rayOrigin, Vector2.up * rayLength);

                if (hit && !movedPassengers.Contains(hit.transform))
                {
                    movedPassengers.Add(hit.transform);
                    float pushX = velocity.x;
                    float pushY = velocity.y;

                    // Riders get the platform's full step and move after it, so they stay in
                    // contact with it.
                    passengerMovement.Add(new PassengerMovement(hit.transform, new Vector3 (pushX, pushY), true, false));

                }
            }

        }
    }

    private void OnDrawGizmos()
    {
        if(Waypoints != null)
        {
            Gizmos.color = Color.red;
            float size = .3f;

            for (int i = 0; i < Waypoints.Length; i++)
            {
                // During play, the route stored at Awake is drawn because the platform has moved
                // away from its start; in the editor, the offsets are drawn around the current
                // position.
                Vector3 globalWaypointsPos = (Application.isPlaying)? globalWaypoints[i]: Waypoints[i] + transform.position;
                Gizmos.DrawLine(globalWaypointsPos - Vector3.up * size, globalWaypointsPos + Vector3.up * size);
                Gizmos.DrawLine(globalWaypointsPos - Vector3.right * size, globalWaypointsPos + Vector3.right * size);
            }
        }
    }

    /// <summary>
    /// Takes effect the next time the platform reaches a waypoint: Update then sets the speed to
    /// zero instead of moving on.
    /// </summary>
    public void DisableAfterOneRide()
    {
        onlyWorksOnce = true;
    }
}
