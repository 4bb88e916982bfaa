/*
 * Tracks whether the player last used mouse and keyboard or a controller, exposing the result
 * through GetInputState. OnGUI checks the current event and input each GUI pass and flips the
 * state only when input from the other device appears, so idle frames leave it unchanged.
 */
using UnityEngine;




public class InputControl : MonoBehaviour
{
	public enum eInputState
	{
		MouseKeyboard,
		Controler
	}

	/// <summary>
	/// Starts as MouseKeyboard, the enum's default value.
	/// </summary>
	private eInputState m_State;

	private void OnGUI()
	{
		if ( m_State == eInputState.Controler && IsMouseKeyboard() )
		{
			m_State = eInputState.MouseKeyboard;
		}
		else if ( m_State == eInputState.MouseKeyboard && IsControlerInput() )
		{
			m_State = eInputState.Controler;
		}
	}

	public eInputState GetInputState()
	{
		return m_State;
	}

	private bool IsMouseKeyboard()
	{
		// Event.current is only set during OnGUI, which is why detection runs there rather than in
		// Update.
		if ( Event.current.isKey || Event.current.isMouse )
		{
			return true;
		}

		if ( Input.GetAxis( "Mouse X" ) != 0 || Input.GetAxis( "Mouse Y" ) != 0 )
		{
			return true;
		}

		return false;
	}

	private bool IsControlerInput()
	{
		if ( Input.GetKey( KeyCode.Joystick1Button0  ) ||
 			 Input.GetKey( KeyCode.Joystick1Button1  ) ||
			 Input.GetKey( KeyCode.Joystick1Button2  ) ||
			 Input.GetKey( KeyCode.Joystick1Button3  ) ||
			 Input.GetKey( KeyCode.Joystick1Button4  ) ||
			 Input.GetKey( KeyCode.Joystick1Button5  ) ||
			 Input.GetKey( KeyCode.Joystick1Button6  ) ||
			 Input.GetKey( KeyCode.Joystick1Button7  ) ||
			 Input.GetKey( KeyCode.Joystick1Button8  ) ||
			 Input.GetKey( KeyCode.Joystick1Button9  ) ||
			 Input.GetKey( KeyCode.Joystick1Button10 ) ||
			 Input.GetKey( KeyCode.Joystick1Button11 ) ||
			 Input.GetKey( KeyCode.Joystick1Button12 ) ||
			 Input.GetKey( KeyCode.Joystick1Button13 ) ||
			 Input.GetKey( KeyCode.Joystick1Button14 ) ||
			 Input.GetKey( KeyCode.Joystick1Button15 ) ||
			 Input.GetKey( KeyCode.Joystick1Button16 ) ||
			 Input.GetKey( KeyCode.Joystick1Button17 ) ||
			 Input.GetKey( KeyCode.Joystick1Button18 ) ||
			 Input.GetKey( KeyCode.Joystick1Button19 ) )
		{
			return true;
		}

		// Stick and trigger movement counts through these Input Manager axes; each name must be
		// defined there or GetAxis throws.
		if ( Input.GetAxis( "Aim" ) != 0 ||
			 Input.GetAxis( "AimY") != 0 ||
			 Input.GetAxis( "AimX" ) != 0 ||
			 Input.GetAxis( "CheckLStickY" ) != 0 ||
			 Input.GetAxis( "CheckLStickX" ) != 0 ||
			 Input.GetAxis( "CheckLTrigger" ) != 0 )
		{
			return true;
		}

		return false;
	}
}
