/*
 * Replaces the system cursor with a square texture drawn at the mouse, sized each frame from
 * screen width and shown only when the Gamepad preference is 0 or a UI panel is up.
 */
using UnityEngine;

public class Cursor : MonoBehaviour
{
	[SerializeField] private Texture2D cursor;

    private int Width = 16;
    private int Heigth = 16;
    public float screenPercentSize = 0.016f;

	private Vector2 mouse;
    private Vector2 oldPos;

    public static bool visible = true;


    #region Unity methods


    void Start ()
    {
        updateCursorSize();
        UnityEngine.Cursor.visible = false;

	}


	void Update ()
    {
        updateCursorSize();
		mouse = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y); //Inverse mousePos between y = 0 top and bottom
	}


	void OnGUI ()
    {
        if (PlayerPrefs.GetInt("Gamepad", 0) == 0 || UI.PanelUp)
        {
            if (visible)
            {
                // Width / 2 is integer division, so a 31-pixel cursor is shifted 15 pixels to
                // centre it.
                GUI.DrawTexture(new Rect(mouse.x - Width / 2, mouse.y - Heigth / 2, Width, Heigth), cursor);
            }
        }
	}

    #endregion Unity methods


    private void CheckMouseMovement()
    {

    }

    private void updateCursorSize()
    {
        // At 1920 pixels wide, 1920 * 0.016 = 30.72, rounded to 31 for both sides.
        float newWidth = Screen.width*screenPercentSize;

        Width = (int)Mathf.Round(newWidth);
        Heigth = (int)Mathf.Round(newWidth);
    }

}
