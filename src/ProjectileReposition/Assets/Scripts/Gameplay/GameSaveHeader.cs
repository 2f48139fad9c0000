/*
 * Describes where the main game, tactics and up to ten save-slot sections lie in a save file, and
 * converts that layout to and from bytes through BinarySerializationUtils.
 */
using System.Runtime.InteropServices;

public struct GameSaveHeader
{
    public int MainGameOffset ;
    public int MainGameSize;
    public int TacticsOffset;
    public int TacticsSize;
    public int SaveSlotsCount;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxSaveSlots)]
    public int[] SaveSlotOffsets;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxSaveSlots)]
    public int[] SaveSlotSizes;
    private const int MaxSaveSlots = 10;

    /// <summary>
    /// This is the marshalled size, so both arrays count at their full ten slots whatever
    /// SaveSlotsCount is: (5 + 10 + 10) ints × 4 bytes = 100 bytes.
    /// </summary>
    public int Size => Marshal.SizeOf(this);

    public byte[] GetBytes()
    {
        return BinarySerializationUtils.GetBytes(this);
    }

    public static GameSaveHeader Load(byte[] bytes)
    {
        return BinarySerializationUtils.FromBytes<GameSaveHeader>(bytes);
    }
}
