/*
 * Keeps the camera at a fixed offset from a player transform, falling back to keypad-driven free
 * movement when no player is assigned. Awake captures the offset and detaches the camera, then
 * Update either moves it by keypad or snaps it to the player each frame.
 */
using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    [SerializeField] private Transform _player;
    [SerializeField] private float speed;
    private Vector3 _originalPos;

    private void Awake ()
    {
        // The local position relative to the parent becomes the follow offset; it must be read
        // before unparenting, because afterwards localPosition equals the world position.
        _originalPos = transform.localPosition;
        // Detached so the camera no longer inherits the parent's movement, rotation or scale.
        transform.parent = null;
    }

    private void Update ()
    {
        #region Debug Controls

        if(Input.GetKeyDown(KeyCode.Keypad7))
        {
            speed = 3f;
        }

        if(Input.GetKeyDown(KeyCode.Keypad9))
        {
            speed = 15f;
        }

        if(_player == null)
        {
            if(Input.GetKey(KeyCode.Keypad4))
            {
                // Speed is in units per second, applied along the camera's own local axes.
                transform.Translate(Vector3.left * Time.deltaTime * speed);
            }

            if(Input.GetKey(KeyCode.Keypad5))
            {
                transform.Translate(Vector3.down * Time.deltaTime * speed);
            }

            if(Input.GetKey(KeyCode.Keypad6))
            {
                transform.Translate(Vector3.right * Time.deltaTime * speed);
            }

            if(Input.GetKey(KeyCode.Keypad8))
            {
                transform.Translate(Vector3.up * Time.deltaTime * speed);
            }

            return;
        }

        #endregion Debug Controls

        if(!PlayerBase.IsBall)
        {
            if(_player.localScale.x < 0)
            {
                transform.position = _player.position + _originalPos;
            }
            else
            {
                transform.position = _player.position + _originalPos;
            }
        }
        else
        {
            if(_player.localScale.x < 0)
            {
                transform.position = _player.position + _originalPos;
            }
            else
            {
                transform.position = _player.position + _originalPos;
            }
        }
    }
}
