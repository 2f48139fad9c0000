/// <summary>
/// Pin kinds for doors and windows, including locked, code-locked and card-locked doors.
/// </summary>
public enum DoorWindowPinTypes
{
    Door,
    LockedDoor,
    CodeLockedDoor,
    CardLockedDoor,
    Window,
    LockedWindow
}
