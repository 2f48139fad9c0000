/*
 * Static front end for saving and loading progress. A save goes to a tactics save when a tactics
 * state is given and to a day save otherwise; the saving message and IsBusy stay on until storage
 * answers. On failure the player can retry or go on without saving. Loading at startup runs as a
 * coroutine that waits for the storage result, allowing retries, before fading in and applying the
 * current settings.
 */
using System;
using System.Collections;
using UnityEngine;

public static class GameSaveManager {
    public static GameProgressSave GameSave { get; private set; } = new GameProgressSave();
    public static bool SaveFileWasCorrupted { get; private set; }
    public static bool IsBusy  { get; private set; }

    public static void SaveGame(TacticsSaveState tacticsState, Texture2D screenshot, bool isSaveAndExit, bool isRetry, Action<bool> callback) {
        ScreenFade.ShowSaveMessage();
        IsBusy = true;
        if(tacticsState != null) {
            GameSave.SaveTactics(GameManager.State, tacticsState, screenshot, isSaveAndExit, isRetry, (result) => {
                ProcessSaveResults(tacticsState, screenshot, isSaveAndExit, callback, result);
            });
        }
        else {
            GameSave.SaveGameDay(GameManager.State, isRetry, (result) => {
                ProcessSaveResults(tacticsState, screenshot, isSaveAndExit, callback, result);
            });
        }
    }

    private static void ProcessSaveResults(TacticsSaveState tacticsState, Texture2D screenshot, bool isSaveAndExit, Action<bool> callback, StorageResults result) {
        ScreenFade.HideSaveMessage();
        IsBusy = false;
        if(result == StorageResults.Success) {
            ScreenFade.FadeIn();
            callback?.Invoke(true);
            return;
        }
        // The PS4 gets its own generic error text, and a lack of space overrides both.
        string key = Application.platform == RuntimePlatform.PS4 ? "SaveErrorMessagePS4" : "SaveErrorMessage";
        if(result == StorageResults.NotEnoughSpace) {
            key = "SaveErrorMessageNotEnoughSpace";
        }
        ScreenFade.ShowFullScreenMessage(TextDatabase.Localize(key), TextDatabase.Localize("Retry"), TextDatabase.Localize("ContinueWithoutSave"), (choice) => {
            ScreenFade.HideFullScreenMessage(() => {
                // Choice 1 is the Retry button. The retry repeats the same save with isRetry set
                // to true.
                if(choice == 1) {
                    SaveGame(tacticsState, screenshot, isSaveAndExit, true, callback);
                }
                else {
                    ScreenFade.FadeIn(() => {
                        callback(false);
                    });
                }
            });
        });
    }

    public static IEnumerator LoadDataCoroutine() {
        bool waitingForStorage = true;
        LoadData(() => {
            waitingForStorage = false;
        });
        // WaitWhile checks the flag every frame until LoadData's callback clears it, which may be
        // after several retries.
        yield return new WaitWhile(() => waitingForStorage);
        ScreenFade.FadeIn();
        GameSettings.Current.ApplyAudioOptions();
        GameSettings.Current.ApplyOtherOptions();
        GameSettings.Current.ApplyGraphicsOptions();
    }

    private static void LoadData(Action callback) {
        SaveFileWasCorrupted = false;
        GameSave.LoadSaveFile((result) => {
            // A missing file counts as success and leaves an empty save, as LoadSaveFile cleared
            // everything before reading.
            if(result == StorageResults.Success || result == StorageResults.FileNotFound) {
                callback();
                return;
            }
            ScreenFade.ShowFullScreenMessage(result == StorageResults.FileCorrupted ? TextDatabase.Localize("LoadErrorMessageCorrupt") : TextDatabase.Localize("LoadErrorMessage"), TextDatabase.Localize("Retry"), TextDatabase.Localize("Continue"), (choice) => {
                ScreenFade.HideFullScreenMessage(()=> {
                    if(choice == 1) {
                        LoadData(callback);
                        return;
                    }
                    // The flag is set for any load error the player chooses to skip, not only
                    // corruption, and play goes on with an empty save.
                    SaveFileWasCorrupted = true;
                    callback();
                });
            });
        });
    }
}
