/*
 * Keeps the player's progress file in memory as an ordered list of per-day game states, an
 * optional tactics-time game state with up to ten tactics slots, and an optional save-and-exit
 * slot. Each of these is wrapped in a lazy loader that decodes its bytes only when asked. Loading
 * copies the whole file into a buffer, parses the header at its start and builds loaders from the
 * header's offsets. Saving rebuilds the whole file through a chain of asynchronous writes that
 * leave room for the header, then fills the header, copies it to the front and hands the buffer to
 * GameStorageManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameProgressSave {
    private GameSerializationUtils serializer;
    private GameProgressFileHeader fileHeader;

    /// <summary>
    /// Ordered oldest first. LastProgress and LoadContinue use the final entry, and LoadDay
    /// truncates the list after the chosen day.
    /// </summary>
    public List<GameDayLazyLoader> ProgressPoints { get; private set; } = new List<GameDayLazyLoader>();
    public GameDayLazyLoader LastProgress {
        get {
            if (ProgressPoints.Count > 0) {
                return ProgressPoints[ProgressPoints.Count - 1];
            }
            return null;
        }
    }
    public GameDayLazyLoader TacticsDay { get; private set; }
    public List<TacticsLazyLoader> TacticsSlots { get; private set; } = new List<TacticsLazyLoader>();
    public TacticsLazyLoader SaveAndExitSlot { get; private set; }

    public bool IsLoaded { get; private set; }
    public bool CanContinue { get { return TacticsDay != null || ProgressPoints.Count > 0; } }
    public bool CanLoadDays { get { return ProgressPoints.Count > 0; } }
    public TacticsSaveState LoadedTacticsState { get; private set; }
    public GameDifficulties Difficulty { get { return fileHeader.Difficulty; } }

    /// <summary>
    /// Two fixed buffers of 10 * 1024 * 1024 = 10,485,760 bytes take turns: one holds the last
    /// loaded or saved file, the other receives the next save. They must differ because tactics
    /// slots copy their stored bytes out of the old file while writing the new one.
    /// </summary>
    private const int saveBufferSize = 10 * 1024 * 1024;
    private byte[] originalSaveBuffer = new byte[saveBufferSize];
    private byte[] newSaveBuffer = new byte[saveBufferSize];
    /// <summary>
    /// Write cursor into newSaveBuffer. After the header gap it moves in step with newSaveLength,
    /// which ends as the total file size.
    /// </summary>
    private int newSaveStart;
    private int newSaveLength;

    public GameProgressSave() {
        serializer = new GameSerializationUtils();
    }

    public void NewGame() {
        IsLoaded = false;
        ClearAll();
    }

    public void LoadSaveFile(Action<StorageResults> callback) {
        IsLoaded = false;
        ClearAll();
        GameStorageManager.LoadProgress((bytes, length, result) => {
            if (result != StorageResults.Success) {
                callback(result);
                Debug.LogWarning("Couldn't load save file: " + result);
                return;
            }
            try {
                // Zeroing first stops bytes of a longer earlier file from lingering past the new
                // length. A file longer than the buffer makes the copy throw, which the catch
                // reports as OtherError.
                Array.Clear(originalSaveBuffer, 0, originalSaveBuffer.Length);
                Array.Copy(bytes, originalSaveBuffer, length);
                LoadHeader(originalSaveBuffer);
                IsLoaded = true;
                callback(StorageResults.Success);
            }
            catch (Exception e) {
                // Any parse failure resets to an empty save, so no half-built loaders remain.
                IsLoaded = false;
                ClearAll();
                Debug.LogException(e);
                callback(StorageResults.OtherError);
            }
        });
    }

    public void LoadContinue(Action<GameState, TacticsSaveState> callback) {
        // In the editor, continuing from any scene other than the main menu drops the tactics
        // data, so the last saved day is loaded instead.
        if(Application.isEditor) {
            if(SceneManager.GetActiveScene().name != "MainMenu") {
                ClearTactics();
            }
        }

        if(!CanContinue) {
            Debug.LogError("No save data loaded to continue.");
            callback(null, null);
            return;
        }
        LoadedTacticsState = null;
        // Priority goes to the save-and-exit slot, then the newest manual tactics slot, then the
        // newest day. The first two also load the tactics-time game state, which SaveTactics sets
        // alongside either slot.
        if(SaveAndExitSlot != null) {
            TacticsDay.Load(serializer, (GameState gamestate) => {
                SaveAndExitSlot.LoadData(serializer, (TacticsSaveState tacticsState) => {
                    LoadedTacticsState = tacticsState;
                    callback(gamestate, tacticsState);
                });
            });
        }
        else if(TacticsDay != null) {
            TacticsDay.Load(serializer, (GameState gamestate) => {
                TacticsSlots[TacticsSlots.Count - 1].LoadData(serializer, (TacticsSaveState tacticsState) => {
                    LoadedTacticsState = tacticsState;
                    callback(gamestate, tacticsState);
                });
            });
        }
        else {
            ProgressPoints[ProgressPoints.Count - 1].Load(serializer, (GameState gamestate) => {
                callback(gamestate, null);
            });
        }
    }

    public void LoadDay(int day, Action<GameState> callback) {
        if(!CanLoadDays) {
            Debug.LogError("No save data loaded to load a day.");
            callback(null);
            return;
        }
        LoadedTacticsState = null;
        GameDayLazyLoader gameDayLazyLoader = null;

        // Keeps points up to and including the first one whose day matches and removes all later
        // ones; stepping i back after RemoveAt keeps the index on the next element. Example: days
        // 1,2,3,4 with day 3 leave 1,2,3 and load 3. With no match nothing is removed.
        for(int i = 0; i < ProgressPoints.Count; i++) {
            if(gameDayLazyLoader != null){
                ProgressPoints.RemoveAt(i);
                i--;
                continue;
            }
            if(ProgressPoints[i].HeaderData.Day == day) {
                gameDayLazyLoader = ProgressPoints[i];
            }
        }

        if(gameDayLazyLoader != null) {
            gameDayLazyLoader.Load(serializer, (GameState gamestate) => {
                callback(gamestate);
            });
        }
        else {
            Debug.LogError("Found no progress data for day " + day);
            callback(null);
        }
    }

    public void LoadTacticsState(TacticsLazyLoader slot, Action<TacticsSaveState> callback) {
        slot.LoadData(serializer, (TacticsSaveState tacticsState) => {
            callback(tacticsState);
        });
    }

    public void ClearTacticsSlots() {
        ClearTactics();
    }

    /// <summary>
    /// The header is read from the start of the buffer. Each loader keeps the same buffer plus its
    /// section's offset and size, and a section of size 0 means that slot is absent.
    /// </summary>
    private void LoadHeader(byte[] bytes) {
        fileHeader = BinarySerializationUtils.FromBytes<GameProgressFileHeader>(bytes);
        for(int i = 0; i < fileHeader.NumProgressPoints; i++) {
            ProgressPoints.Add(new GameDayLazyLoader(bytes, fileHeader.ProgressPoints[i]));
        }
        if(fileHeader.TacticsProgressPoint.Data.Size > 0) {
            TacticsDay = new GameDayLazyLoader(bytes, fileHeader.TacticsProgressPoint);
        }
        for(int i = 0; i < fileHeader.NumTacticsSaves; i++) {
            TacticsSlots.Add(new TacticsLazyLoader(bytes, fileHeader.TacticsSlots[i]));
        }
        if(fileHeader.SaveAndExitSlot.Data.Size > 0) {
            SaveAndExitSlot = new TacticsLazyLoader(bytes, fileHeader.SaveAndExitSlot);
        }
    }


    public void SaveGameDay(GameState gameState, bool isRetry, Action<StorageResults> callback) {
        // A day save leaves tactics mode, so all tactics data and screenshots are dropped before
        // the file is rebuilt.
        ClearTactics();
        // If the last two points share a day, the newer one is replaced, so a day keeps at most
        // two consecutive points. Example: days 3,3 then saving day 4 gives 3,4, while saving day
        // 3 again gives 3,3.
        if(ProgressPoints.Count >= 2 && ProgressPoints[ProgressPoints.Count - 1].HeaderData.Day == ProgressPoints[ProgressPoints.Count - 2].HeaderData.Day) {
            ProgressPoints.RemoveAt(ProgressPoints.Count - 1);
        }
        GameDayLazyLoader gameDayLazyLoader = new GameDayLazyLoader(gameState);
        ProgressPoints.Add(gameDayLazyLoader);
        CollectFileAndSave(gameState.Difficulty, isRetry, callback);
    }

    public void SaveTactics(GameState gameState, TacticsSaveState tacticState, Texture2D screenshot, bool isSaveAndExit, bool isRetry, Action<StorageResults> callback) {
        TacticsDay = new GameDayLazyLoader(gameState);
        var slotLoader = new TacticsLazyLoader(tacticState, screenshot);
        // A save-and-exit leaves the manual slots unchanged. A manual save discards any
        // save-and-exit slot and, once ten slots exist, evicts the oldest and destroys its
        // texture.
        if(isSaveAndExit) {
            SaveAndExitSlot = slotLoader;
        }
        else {
            SaveAndExitSlot = null;
            if(TacticsSlots.Count >= 10) {
                var slot = TacticsSlots.PopItemAt(0);
                if(slot.Screenshot != null) {
                    UnityEngine.Object.Destroy(slot.Screenshot);
                }
            }
            TacticsSlots.Add(slotLoader);
        }
        CollectFileAndSave(gameState.Difficulty, isRetry, callback);
    }

    private void CollectFileAndSave(GameDifficulties difficulty, bool isRetry, Action<StorageResults> callback) {
        Array.Clear(newSaveBuffer, 0, newSaveBuffer.Length);
        fileHeader = new GameProgressFileHeader(difficulty);
        fileHeader.NumProgressPoints = ProgressPoints.Count;
        fileHeader.NumTacticsSaves = TacticsSlots.Count;
        // Sections start right after a gap the size of the serialized header, which is written
        // last once every section's address is known. Example: a 500-byte header and a 2,000-byte
        // day leave newSaveStart and newSaveLength at 2,500.
        newSaveStart = BinarySerializationUtils.GetSize(fileHeader);
        newSaveLength = newSaveStart;
        // Sections are written one after another through nested callbacks: game days, the tactics
        // game state, each tactics slot, then the save-and-exit slot. Any step reporting failure
        // ends the chain through OnError.
        SaveGameDays(0, (success1) => {
            if(!success1) {
                OnError(callback);
                return;
            }
            SaveTacticsDay((success2) => {
                if(!success2) {
                    OnError(callback);
                    return;
                }
                SaveTacticsDay((success3) => {
                    if(!success3) {
                        OnError(callback);
                        return;
                    }
                    SaveTacticsSlots(0, (success4) => {
                        if(!success4) {
                            OnError(callback);
                            return;
                        }
                        SaveSaveAndExitSlot((success5) => {
                            if(!success5) {
                                OnError(callback);
                                return;
                            }
                            // Loaders update their HeaderData addresses while saving, so the
                            // header can only be filled after the last write.
                            FillHeader();
                            var headerbytes = BinarySerializationUtils.GetBytes(fileHeader);
                            Array.Copy(headerbytes, newSaveBuffer, headerbytes.Length);
                            GameStorageManager.SaveProgress(newSaveBuffer, newSaveLength, isRetry, callback);
                            // After the hand-off the written buffer becomes originalSaveBuffer,
                            // which tactics loaders now point into, and the previous file's buffer
                            // is reused for the next save.
                            var swap = newSaveBuffer;
                            newSaveBuffer = originalSaveBuffer;
                            originalSaveBuffer = swap;
                        });
                    });
                });
            });
        });
    }

    private void OnError(Action<StorageResults> callback) {
        // The partly written buffer is replaced with a new array, and originalSaveBuffer is left
        // as it was.
        newSaveBuffer = new byte[saveBufferSize];
        callback(StorageResults.OtherError);
    }

    private void FillHeader() {
        for(int i = 0; i < ProgressPoints.Count; i++) {
            fileHeader.ProgressPoints[i] = ProgressPoints[i].HeaderData;
        }
        if(TacticsDay != null) {
            fileHeader.TacticsProgressPoint = TacticsDay.HeaderData;
        }
        for(int i = 0; i < TacticsSlots.Count; i++) {
            fileHeader.TacticsSlots[i] = TacticsSlots[i].HeaderData;
        }
        if(SaveAndExitSlot != null) {
            fileHeader.SaveAndExitSlot = SaveAndExitSlot.HeaderData;
        }
    }

    /// <summary>
    /// Recurses through the save callbacks one index at a time. A returned length of 0 counts as
    /// failure.
    /// </summary>
    private void SaveGameDays(int index, Action<bool> callback) {
        if(index >= ProgressPoints.Count) {
            callback(true);
            return;
        }
        ProgressPoints[index].Save(serializer, newSaveBuffer, newSaveStart, (length) => {
            if(length > 0) {
                newSaveStart += length;
                newSaveLength += length;
                SaveGameDays(index + 1, callback);
                return;
            }
            callback(false);
        });
    }

    private void SaveTacticsDay(Action<bool> callback) {
        if(TacticsDay == null) {
            callback(true);
            return;
        }
        TacticsDay.Save(serializer, newSaveBuffer, newSaveStart, (length) => {
            if(length > 0) {
                newSaveStart += length;
                newSaveLength += length;
                callback(true);
                return;
            }
            callback(false);
        });
    }

    private void SaveTacticsSlots(int index, Action<bool> callback) {
        if(index >= TacticsSlots.Count) {
            callback(true);
            return;
        }
        // Each slot writes its PNG screenshot and then its compressed state back to back,
        // advancing the cursor after each.
        TacticsSlots[index].SaveScreenshot(newSaveBuffer, newSaveStart, (length1) => {
            if(length1 > 0) {
                newSaveStart += length1;
                newSaveLength += length1;
                TacticsSlots[index].SaveState(serializer, newSaveBuffer, newSaveStart, (length2) => {
                    if(length2 > 0) {
                        newSaveStart += length2;
                        newSaveLength += length2;
                        SaveTacticsSlots(index + 1, callback);
                        return;
                    }
                    callback(false);
                });
                return;
            }
            callback(false);
        });
    }

    private void SaveSaveAndExitSlot(Action<bool> callback) {
        if(SaveAndExitSlot == null) {
            callback(true);
            return;
        }
        SaveAndExitSlot.SaveState(serializer, newSaveBuffer, newSaveStart, (length) => {
            if(length > 0) {
                newSaveStart += length;
                newSaveLength += length;
                callback(true);
                return;
            }
            callback(false);
        });
    }

    private void ClearAll() {
        fileHeader = default(GameProgressFileHeader);
        ProgressPoints.Clear();
        ClearTactics();
    }

    private void ClearTactics() {
        LoadedTacticsState = null;
        TacticsDay = null;
        // Screenshots are Unity textures, whose native memory garbage collection does not reclaim,
        // so each is destroyed before its loader is dropped.
        foreach (var slot in TacticsSlots) {
            if(slot.Screenshot != null) {
                UnityEngine.Object.Destroy(slot.Screenshot);
            }
        }
        if (SaveAndExitSlot != null && SaveAndExitSlot.Screenshot != null) {
            UnityEngine.Object.Destroy(SaveAndExitSlot.Screenshot);
        }
        SaveAndExitSlot = null;
        TacticsSlots.Clear();
    }
}
