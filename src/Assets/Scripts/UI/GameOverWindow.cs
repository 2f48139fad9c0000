using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

// The game over screen.
public class GameOverWindow : BaseWindowSingleton<GameOverWindow>
{
    // Some useful references.
    [SerializeField]
    TextMeshProUGUI Message;
    [SerializeField]
    TextMeshProUGUI Description;

    // Shows the window with the given message and description.
    public void Show(string message, string description, bool withCutscene)
    {
        // The texts are set after Open, inside the callback.
        ShowCutscene(withCutscene, () => {
            Open();
            Message.text = message;
            if (Description != null)
            {
                // Description is optional; a null or empty text hides the field instead of showing
                // a blank line.
                if (string.IsNullOrEmpty(description))
                {
                    Description.gameObject.SetActive(false);
                }
                else
                {
                    Description.gameObject.SetActive(true);
                    Description.text = description;
                }
            }
        });
        
    }

    void ShowCutscene(bool withCutscene, System.Action callback)
    {
        if (!withCutscene)
        {
            callback();
            return;
        }
    }

    protected override void OnOpen()
    {
        // Call the base function (actually opens.)
        CustomCursor.FadeIn();
        ScreenFade.FadeIn();

        base.OnOpen();
    }

    // Goes to the main menu.
    public void GoToMainMenu()
    {
        // Fade out then go to menu
        ScreenFade.FadeOut(() => {
            // Runs from the fade-out callback, so state reset, music stop and level load follow
            // the fade.
            GameManager.GameOver();
            MusicManager.Instance.StopMusic(0f);
            GameLevelManager.LoadLevel("MainMenu");
        });
    }
}
