/*
 * Lets the player pick a saved day to restart from. Show opens the window and builds a calendar up
 * to the last progress day, wiring each visible button to ItemSelected, which highlights the
 * chosen button and fills the info panel from the matching progress point. LoadProgressPoint asks
 * for confirmation, and only an accepted answer sets loadSelectedDay and closes, so that OnClose
 * starts a new game for day 0 or loads the chosen day; any other close just dismisses the window.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameLoadWindow : BaseWindowSingleton<GameLoadWindow>
{
    [SerializeField]
    private GameObject[] ProgressMarkers;
    [SerializeField]
    private CalendarButton[] DayButton;

    [SerializeField]
    private TextMeshProUGUI Date;
    [SerializeField]
    private TextMeshProUGUI Mission1;
    [SerializeField]
    private TextMeshProUGUI Mission2;
    [SerializeField]
    private TextMeshProUGUI Money;
    [SerializeField]
    private TextMeshProUGUI RebelPoints;
    [SerializeField]
    private TextMeshProUGUI StreetCred;
    [SerializeField]
    private Transform StreetCredIcon;
    [SerializeField]
    private TextMeshProUGUI SavePoints;
    [SerializeField]
    private GameObject InfinityIcon;
    [Space]
    [SerializeField]
    private UIGroupNavigation Navigation;

    /// <summary>
    /// Set only by an accepted confirmation and reset on every Show, so plain closes load nothing.
    /// </summary>
    private bool loadSelectedDay;
    /// <summary>
    /// Day 0 means starting a new game; other values are save day numbers matched against the
    /// progress points by GetProgressIndex.
    /// </summary>
    private int selectedDay;

    public void Show()
    {
        this.Open();
        this.loadSelectedDay = false;
        this.InitializeCalendar();
    }

    public void LoadProgressPoint()
    {
        string message = (this.selectedDay == 0 ? TextDatabase.Localize("NewGameConfirmation") : TextDatabase.Localize("LoadGameConfirmation"));
        BaseWindowSingleton<ConfirmationWindow>.Instance.Show(message, (bool accept) =>
        {
            if (accept == true)
            {
                this.loadSelectedDay = true;
                this.Close();
            }
        });
    }

    private void InitializeCalendar()
    {
        int day = GameSaveManager.GameSave.LastProgress.HeaderData.Day;
        for (int i = 0; i < this.ProgressMarkers.Length; i++)
        {
            int currentDay = i + 1;
            // Markers show where the last day falls, and any day past 5 lights the fifth marker;
            // for example, day 7 lights only marker index 4.
            this.ProgressMarkers[i].SetActive(currentDay == day || (day > 5 && currentDay == 5));
        }

        for (int i = 0; i < this.DayButton.Length; i++)
        {
            // Button index equals day number, so for day 3 the buttons 0 to 3 are shown, including
            // the new-game button at 0.
            this.DayButton[i].gameObject.SetActive(i <= day);
            this.DayButton[i].Initialize(null, this.ItemSelected);
        }

        this.ItemSelected(day);
        this.Navigation.SelectObject(this.DayButton[day].gameObject);
    }

    private void ShowInfo(int day)
    {
        // Day 0 gets a fixed date under the Month10 key, while saved days use the Month11 key with
        // their day number.
        if (day == 0)
        {
            this.Date.text = TextDatabase.Localize("Month10") + " 31" + TextDatabase.Localize("DayPostfix");
        }
        else
        {
            this.Date.text = TextDatabase.Localize("Month11") + " " + day + TextDatabase.Localize("DayPostfix");
        }

        // The infinity icon appears only on Easy, and the save-point count is hidden on Hard.
        this.InfinityIcon.SetActive(GameSaveManager.GameSave.Difficulty == GameDifficulties.Easy);
        this.SavePoints.gameObject.SetActive(GameSaveManager.GameSave.Difficulty != GameDifficulties.Hard);

        GameDayLazyLoader progress = this.GetProgressPoint(day);
        // When no saved point matches the day, zeroed starting values are shown with the Bank
        // location as the only mission.
        if (progress == null)
        {
            this.Mission1.text = RiptonMapLocations.Bank.GetTitle();
            this.Mission2.gameObject.SetActive(false);
            this.Money.text = GameUtilities.FormatMoneyWithoutSign(0);
            this.RebelPoints.text = "0";
            this.StreetCred.text = GameUtilities.FormatStreetCred(0);
            this.StreetCredIcon.rotation = Quaternion.identity;
            this.SavePoints.text = "0";
            return;
        }

        this.Mission1.text = progress.HeaderData.Mission1.GetTitle();
        if (progress.HeaderData.Mission2 != RiptonMapLocations.None)
        {
            this.Mission2.gameObject.SetActive(true);
            this.Mission2.text = progress.HeaderData.Mission2.GetTitle();
        }
        else
        {
            this.Mission2.gameObject.SetActive(false);
        }
        this.Money.text = GameUtilities.FormatMoneyWithoutSign(progress.HeaderData.Money);
        this.RebelPoints.text = progress.HeaderData.RebelPoints.ToString();
        this.StreetCred.text = GameUtilities.FormatStreetCred(progress.HeaderData.StreetCred);
        // Negative street cred turns the icon upside down; zero or positive leaves it upright.
        this.StreetCredIcon.rotation = (progress.HeaderData.StreetCred >= 0 ? Quaternion.identity : Quaternion.Euler(0, 0, 180));
        this.SavePoints.text = progress.HeaderData.SavePoints.ToString();
    }

    private void ItemSelected(int day)
    {
        for (int i = 0; i < this.DayButton.Length; i++)
        {
            // Exactly one button ends up selected: the one whose index equals day.
            this.DayButton[i].IsSelected = (day == i);
        }

        this.selectedDay = day;
        this.ShowInfo(day);
    }

    /// <summary>
    /// Linear search that returns the first progress point whose header day matches, or -1 when
    /// none does.
    /// </summary>
    private int GetProgressIndex(int day)
    {
        for (int i = 0; i < GameSaveManager.GameSave.ProgressPoints.Count; i++)
        {
            if (GameSaveManager.GameSave.ProgressPoints[i].HeaderData.Day == day)
            {
                return i;
            }
        }

        return -1;
    }

    private GameDayLazyLoader GetProgressPoint(int day)
    {
        int index = this.GetProgressIndex(day);
        if (index >= 0)
        {
            return GameSaveManager.GameSave.ProgressPoints[index];
        }

        return null;
    }

    /// <summary>
    /// Runs on every close, but only a confirmed choice triggers the fade and the load.
    /// </summary>
    protected override void OnClose()
    {
        if (this.loadSelectedDay == true)
        {
            ScreenFade.FadeOut();
            if (this.selectedDay == 0)
            {
                GameLevelManager.LoadNewGame(GameSaveManager.GameSave.Difficulty);
            }
            else
            {
                GameManager.LoadDay(this.selectedDay);
            }
        }
    }
}
