/*
 * Fixed-layout header that locates the main-game, tactics and per-slot save sections inside one
 * byte blob by offset and size. BinarySerializationUtils converts it to and from bytes.
 */
using System.Runtime.InteropServices;

public struct GameSaveHeader
{
    public int MainGameOffset ;
    public int MainGameSize;
    public int TacticsOffset;
    public int TacticsSize;
    public int SaveSlotsCount;
    public int[] SaveSlotOffsets;
    public int[] SaveSlotSizes;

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
