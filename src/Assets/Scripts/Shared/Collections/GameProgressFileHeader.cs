/*
 * Describes the binary save-file layout and loads or rewrites day states inside it.
 * GameProgressFileHeader is a fixed-size, one-byte-packed header with room for 9 day progress
 * points and 10 tactics slots. Each entry points into a shared byte buffer through a
 * FileDataAddress offset and size. GameDayLazyLoader wraps one day: it starts from either a
 * deserialized GameState or a raw buffer plus header, and it decodes only on the first Load. On
 * Save it copies raw bytes when it holds a buffer and serializes otherwise, then repoints the
 * header at the new location.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class GameDayLazyLoader
{
    public DayStateFileData HeaderData;
    public GameState State { get; private set; }
    /// <summary>
    /// Bytes this day was read from or last written into; HeaderData.Data marks its slice.
    /// </summary>
    private byte[] buffer;

    public GameDayLazyLoader(byte[] buffer, DayStateFileData data)
    {
        this.HeaderData = data;
        this.buffer = buffer;
    }

    public GameDayLazyLoader(GameState state)
    {
        this.State = state;
        this.HeaderData = new DayStateFileData(state);
    }

    /// <summary>
    /// A cached State is returned directly; otherwise the slice is deserialized and cached, so
    /// later loads skip decoding.
    /// </summary>
    public void Load(GameSerializationUtils serializer, Action<GameState> callback)
    {
        if(State != null)
        {
            callback(State);
            return;
        }
        serializer.DeserializeGameState(buffer, HeaderData.Data.Offset, HeaderData.Data.Size, result =>
        {
            State = result;
            callback(result);
        });
    }

    /// <summary>
    /// Writes this day at start and reports the byte count. After any successful write the loader
    /// points at the output buffer, so later saves copy bytes instead of serializing.
    /// </summary>
    public void Save(GameSerializationUtils serializer, byte[] buffer, int start, Action<int> callback)
    {
        if (this.buffer != null)
        {
            // Use the original buffer instead of serializing the state
            // Make sure the state isn't set either, so that on subsequent saves uses this faster method
            Array.Copy(this.buffer, HeaderData.Data.Offset, buffer, start, HeaderData.Data.Size);
            UpdateBuffer(buffer, start, HeaderData.Data.Size);
            callback(HeaderData.Data.Size);
            return;
        }
        // Otherwise, serialize and write the state
        serializer.SerializeGameState(State, (bytes, length) =>
        {
            if (bytes != null)
            {
                Array.Copy(bytes, 0, buffer, start, length);
                UpdateBuffer(buffer, start, length);
                callback(length);
            }
            else
            {
                // A failed serialization reports 0 bytes and leaves the buffer and address
                // unchanged.
                callback(0);
            }
        });
    }

    private void UpdateBuffer(byte[] buffer, int start, int length)
    {
        this.buffer = buffer;
        HeaderData.Data = new FileDataAddress(start, length);
    }
}

/// <summary>
/// Pack = 1 and the ByValArray sizes keep the marshalled size fixed however many slots are in use;
/// NumProgressPoints and NumTacticsSaves give how many entries are live.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct GameProgressFileHeader
{
    public GameDifficulties Difficulty;
    public int NumProgressPoints;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxProgressPoints)]
    public DayStateFileData[] ProgressPoints;
    private const int MaxProgressPoints = 9;
    public DayStateFileData TacticsProgressPoint;
    public int NumTacticsSaves;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxTacticsSlots)]
    public TacticsSaveSlotFileData[] TacticsSlots;
    private const int MaxTacticsSlots = 10;
    public TacticsSaveSlotFileData SaveAndExitSlot;

    public GameProgressFileHeader(GameDifficulties difficulty)
    {
        Difficulty = difficulty;
        NumProgressPoints = 0;
        ProgressPoints = new DayStateFileData[MaxProgressPoints];
        TacticsProgressPoint = new DayStateFileData();
        NumTacticsSaves = 0;
        TacticsSlots = new TacticsSaveSlotFileData[MaxTacticsSlots];
        SaveAndExitSlot = new TacticsSaveSlotFileData();
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct FileDataAddress
{
    public int Offset;
    public int Size;

    public FileDataAddress(int offset, int size)
    {
        Offset = offset;
        Size = size;
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct DayStateFileData
{
    public int ProgressPointIndex;
    public int Day;
    public int Money;
    public int StreetCred;
    public int RebelPoints;
    public int SavePoints;
    public RiptonMapLocations Mission1;
    public RiptonMapLocations Mission2;
    public FileDataAddress Data;

    /// <summary>
    /// Copies summary figures without the state body. Data stays zeroed until a save sets it, and
    /// the mission slots take the first two available locations, staying None when fewer exist.
    /// </summary>
    public DayStateFileData(GameState state)
    {
        ProgressPointIndex = state.ProgressPointIndex;
        Day = state.Day;
        Money = state.Money;
        RebelPoints = state.RebelPoints;
        SavePoints = state.SavePoints;
        StreetCred = state.StreetCred;
        Mission1 = RiptonMapLocations.None;
        Mission2 = RiptonMapLocations.None;
        var availableLocations = RiptonMapLocationsExtensions.GetAvailableLocations(GameManager.State.CompletedMissions);
        if(availableLocations.Count > 0)
        {
            Mission1 = availableLocations[0];
        }
        if (availableLocations.Count > 1)
        {
            Mission2 = availableLocations[1];
        }
        Data = new FileDataAddress();
    }
}

[StructLayout(LayoutKind.Sequential, Pack = 1)]
public struct TacticsSaveSlotFileData
{
    private const int MaxCops = 6;
    public long TimeStamp;
    public int NumCops;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxCops)]
    public CopHealthStates[] Cops;
    public FileDataAddress Screenshot;
    public FileDataAddress Data;

    /// <summary>
    /// Room for 6 cops only; a phase with more would index past the Cops array.
    /// </summary>
    public void Initlize(TacticsSaveState state)
    {
        TimeStamp = DateTime.Now.ToFileTimeUtc();
        NumCops = state.Phase.Cops.Count;
        Cops = new CopHealthStates[MaxCops];
        for (int i = 0; i < state.Phase.Cops.Count; i++)
        {
            Cops[i] = GetCopHealth(state.Phase.Cops[i]);
        }
    }

    /// <summary>
    /// Death is checked before injury, so a dead, injured cop reads Dead.
    /// </summary>
    private CopHealthStates GetCopHealth(CopTacticsState cop)
    {
        if(cop.IsDead)
        {
            return CopHealthStates.Dead;
        }
        if(cop.Injury != InjuryBodyParts.None)
        {
            return CopHealthStates.Injured;
        }
        return CopHealthStates.Healthy;
    }

    /// <summary>
    /// Stored as UTC file time and converted to local time only when read.
    /// </summary>
    public DateTime Time => DateTime.FromFileTimeUtc(TimeStamp).ToLocalTime();
}
