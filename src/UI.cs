/// <summary>
/// True while a menu panel is shown.
/// </summary>
public static class UI {
    public static bool PanelUp;
}
