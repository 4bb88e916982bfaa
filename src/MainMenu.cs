using UnityEngine;

/// <summary>
/// The main menu is up from the start of its scene until PlayGame is pressed.
/// </summary>
public class MainMenu : MonoBehaviour {
    public bool MenuUp;
    [SerializeField] GameObject menuPanel;

    private void Awake() {
        MenuUp = true;
        UI.PanelUp = true;
    }

    public void PlayGame() {
        if (menuPanel != null) {
            menuPanel.SetActive(false);
        }
        MenuUp = false;
        UI.PanelUp = false;
    }
}
