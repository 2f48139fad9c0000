/// <summary>
/// Edge kinds whose explicit codes are listed out of order but cover 0 to 14, each used once, with
/// Wall implicitly 1.
/// </summary>
public enum EdgeTypes
{
    None,
    Wall,
    LowWall = 9,
    LowBlockage = 2,
    LowFence = 5,
    MidFence = 6,
    HighFence = 7,
    HighBlockage = 8,
    WindowOpen = 3,
    WindowClosed = 10,
    DoorOpen = 4,
    DoorClosed = 11,
    WindowFence = 12,
    Drop = 13,
    BlockedWindow = 14
}
