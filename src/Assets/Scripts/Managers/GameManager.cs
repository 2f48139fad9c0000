/*
 * Holds the current GameState and the flags around creating or loading it. ContinueGame and
 * LoadDay load state asynchronously through GameSaveManager. A null result shows a localized
 * corrupt-save message; otherwise the state runs OnDeserialization and GameLevelManager loads its
 * level. GameOver notifies subscribers and clears State, which makes GameInitialized false.
 */
using System;

public static class GameManager
{
    public static GameState State
    {
        get;
        private set;
    }

    public static bool GameInitialized
    {
        get
        {
            return State != null;
        }
    }

    /// <summary>
    /// Only stored here; nothing in this class reads or sets it.
    /// </summary>
    public static bool IsPaused
    {
        get;
        set;
    }

    public static event Action OnGameOver;

    /// <summary>
    /// True from the start of an asynchronous load until its callback finishes. InitializeDebugGame
    /// returns early while it is set.
    /// </summary>
    public static bool Initializing { get; private set; }

    /// <summary>
    /// Resets the save data and builds fresh state, but loads no level and leaves Initializing
    /// unchanged.
    /// </summary>
    public static void NewGame(GameDifficulties difficulty)
    {
        UnityEngine.Debug.Log("New game");

        GameSaveManager.GameSave.NewGame();
        State = new GameState();
        State.InitilizeNewGame(difficulty);
    }

    public static void ContinueGame()
    {
        Initializing = true;
        GameSaveManager.GameSave.LoadContinue(new Action<GameState, TacticsSaveState>((GameState gameState, TacticsSaveState tacticsState) =>
        {
            // On a failed load State keeps its previous value. Pressing Ok hides the message and
            // fades the screen back in.
            if (gameState == null)
            {
                Initializing = false;
                ScreenFade.ShowFullScreenMessage(
                    TextDatabase.Localize("LoadErrorMessageCorrupt", true),
                    TextDatabase.Localize("Ok", true),
                    null,
                    (int result) =>
                    {
                        ScreenFade.HideFullScreenMessage();
                        ScreenFade.FadeIn();
                    });
            }
            else
            {
                // OnDeserialization runs before Initializing is cleared and the level loads, so
                // the level starts with finished state.
                State = gameState;
                State.OnDeserialization();
                Initializing = false;
                GameLevelManager.LoadGameLevel(State);
            }
        }));
    }

    public static void LoadDay(int day)
    {
        Initializing = true;
        GameSaveManager.GameSave.LoadDay(day, new Action<GameState>((GameState gameState) =>
        {
            if (gameState == null)
            {
                Initializing = false;
                ScreenFade.ShowFullScreenMessage(
                    TextDatabase.Localize("LoadErrorMessageCorrupt", true),
                    TextDatabase.Localize("Ok", true),
                    null,
                    (int result) =>
                    {
                        ScreenFade.HideFullScreenMessage();
                        ScreenFade.FadeIn();
                    });
            }
            else
            {
                State = gameState;
                State.OnDeserialization();
                Initializing = false;
                GameLevelManager.LoadGameLevel(State);
            }
        }));
    }

    /// <summary>
    /// Subscribers run while State is still set, so they can read the ending game before it is
    /// cleared.
    /// </summary>
    public static void GameOver()
    {
        OnGameOver?.Invoke();
        State = null;
    }

    /// <summary>
    /// Runs one attempt at a time. It loads the save file and continues from it if possible, or
    /// otherwise starts an Easy new game. Unlike ContinueGame it loads no level and shows no error,
    /// and a null loaded state skips OnDeserialization.
    /// </summary>
    public static void InitializeDebugGame()
    {
        if (Initializing)
        {
            return;
        }
        Initializing = true;

        UnityEngine.Debug.LogWarning("ONLY FOR DBUG: Forcefully Starting/loading the game. This should not happen in normal gameplay.");
        GameSaveManager.GameSave.LoadSaveFile(new Action<StorageResults>((StorageResults result) =>
        {
            if (GameSaveManager.GameSave.CanContinue)
            {
                GameSaveManager.GameSave.LoadContinue(new Action<GameState, TacticsSaveState>((GameState gameState, TacticsSaveState tacticsState) =>
                {
                    State = gameState;
                    if (State != null)
                    {
                        State.OnDeserialization();
                    }
                    Initializing = false;
                }));
            }
            else
            {
                NewGame(GameDifficulties.Easy);
                Initializing = false;
            }
        }));
    }
}
