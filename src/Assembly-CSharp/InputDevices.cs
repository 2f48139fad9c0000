/// <summary>
/// Input device kinds, with MouseAndKeyboard as 0 and therefore the default.
/// </summary>
public enum InputDevices
{
    MouseAndKeyboard,
    XboxController,
    PlayStationController,
    TouchScreen,
    NintendoController
}
