/*
 * A sliding door whose visual jumps between a closed and an open position one collider-width apart
 * along its local right axis, with the collider enabled only while closed. Public DoorOpen and
 * DoorClose schedule the private open and close methods by name through Invoke after configurable
 * delays. Through openTime and closedTime, each move can schedule the reverse one, which gives a
 * looping door. Closing is refused while a box cast finds the player in the doorway, and is
 * retried after 0.3 s.
 */
using UnityEngine;

public class Door : MonoBehaviour
{
    Vector3 closedPosition;
    Vector3 openPosition;
    public GameObject doorVisual;
    LayerMask playerLayer;
    BoxCollider2D boxCollider;

    float width;
    float height;
    [Tooltip("Is the door open or not, manually set this in inspector when you place doors")]
    public bool open = false;
    [Tooltip("How long the door stays open before closing again, 0 is forever")]
    public float openTime = 0f;
    [Tooltip("How long the door stays closed before opening again, 0 is forever")]
    public float closedTime = 0f;
    [Tooltip("Should the door open/close immediately")]
    public bool startImmediately = false;
    [Tooltip("Only on trigger event. How long the door waits until triggering open")]
    public float waitUntilOpen = 0f;
    [Tooltip("Only on trigger event. How long the door waits until triggering close")]
    public float waitUntilClose = 0f;
    public bool isLooping;

    private void Awake()
    {
        boxCollider = GetComponent<BoxCollider2D>();
        // The door slides by its width.
        width = boxCollider.size.x;
        height = boxCollider.size.y;
        playerLayer = LayerMask.GetMask("Player");
    }
    private void Start()
    {
        // If placed open, the current position is the open one and closed lies one width to the
        // right; otherwise the current position is closed and open lies one width to the left. For
        // example, width 2 at x=5 placed closed gives open at x=3.
        if (open)
        {
            boxCollider.enabled = false;
            openPosition = transform.position;
            closedPosition = openPosition;
            closedPosition += transform.right * width;
        }
        else
        {
            closedPosition = transform.position;
            openPosition = closedPosition;
            openPosition += -transform.right * width;
        }
        if (startImmediately)
        {
            if (open)
            {
                CloseDoor();
            }
            else
            {
                OpenDoor();
            }
        }
    }

    public void DoorOpen()
    {
        Invoke("OpenDoor", waitUntilOpen);
    }

    public void DoorClose()
    {
        Invoke("CloseDoor", waitUntilClose);
    }

    private void OpenDoor()
    {
        OpenDoorMethod();
        // With isLooping, CloseDoor schedules OpenDoor again, so the door keeps cycling while both
        // times are nonzero; without it the NoLoop variants do one reverse step and stop. A zero
        // time ends the chain.
        if (isLooping)
        {
            if (openTime != 0f)
            {
                Invoke("CloseDoor", openTime);
            }
        }
        else
        {
            if (openTime != 0f)
            {
                Invoke("CloseDoorNoLoop", openTime);
            }
        }
    }

    private void OpenDoorNoLoop()
    {
        OpenDoorMethod();
    }

    private void CloseDoor()
    {
        CloseDoorMethod();
        if (isLooping)
        {
            if (closedTime != 0f)
            {
                Invoke("OpenDoor", closedTime);
            }
        }
        else
        {
            if (closedTime != 0f)
            {
                Invoke("OpenDoorNoLoop", closedTime);
            }
        }
    }

    private void CloseDoorNoLoop()
    {
        CloseDoorMethod();
    }

    /// <summary>
    /// The open flag guards both moves, so repeated or overlapping Invoke calls do nothing when the
    /// door is already in that state.
    /// </summary>
    private void OpenDoorMethod()
    {
        if (!open)
        {
            doorVisual.transform.position = openPosition;
            open = true;
            boxCollider.enabled = false;
        }
    }
    private void CloseDoorMethod()
    {
        if (open && CheckIfCanClose())
        {
            boxCollider.enabled = true;
            doorVisual.transform.position = closedPosition;
            open = false;
        }
    }

    public bool CheckIfCanClose()
    {
        // Casts a height-by-height box from the open position along local right for 1.5 widths on
        // the Player layer, covering the doorway.
        if (Physics2D.BoxCast(openPosition, new Vector2(height, height), 0f, transform.right, width * 1.5f, playerLayer))
        {
            Invoke("CloseDoorMethod", 0.3f);
            return false;
        }
        return true;
    }
}
