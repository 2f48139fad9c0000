/*
 * Builds the credits text once from the credits database and then scrolls it vertically from a
 * normalized progress value. Small lines are dealt round-robin into the column labels, while every
 * other line goes into the main label in database order, with the first bold line styled as a
 * title and later bold lines styled as headings. SetPosition maps progress 0..1 onto a range that
 * starts with the content just below the viewport and ends with it just above. SetPosition also
 * eases each new position halfway from the previous one. Text must be initialized before scrolling
 * so the content height is meaningful.
 */
using System.Text;
using UnityEngine;

public class Credits : MonoBehaviour
{
    [SerializeField] private RectTransform RectTransform = null;
    [SerializeField] private RectTransform ItemsRoot = null;
    [SerializeField] private TMPro.TextMeshProUGUI MainText = null;
    [SerializeField] private TMPro.TextMeshProUGUI[] Columns = null;
    [SerializeField] private Color TitleColor = Color.red;
    /// <summary>
    /// Last applied Y, kept between calls so SetPosition can smooth. Null until the first call, so
    /// that call jumps straight to its target.
    /// </summary>
    private float? previousY;

    private const string BoldStart = "<color=#a63234><font=\"Uni Sans Heavy SDF\">";
    private const string BoldEnd = "</color></font>";
    private const string TitleStart = "<font=\"Uni Sans Heavy SDF\">";
    private const string TitleEnd = "</font>";

    public void Initialize()
    {
        InitializeText();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void SetPosition(float position)
    {
        // With a viewport height of 1000 and content height of 3000, min is -500 and max is 3500,
        // so position 0.5 targets 1500. Mathf.Lerp clamps position to 0..1, so values past 1 hold
        // at max.
        float min = -RectTransform.sizeDelta.y * 0.5f;
        float h = ItemsRoot.sizeDelta.y;
        float max = RectTransform.sizeDelta.y * 0.5f + h;
        float y = Mathf.Lerp(min, max, position);
        if (previousY != null)
        {
            // Moves only halfway toward the target each call. With a previous Y of 1000 and a
            // target of 1500, the applied Y is 1250, which smooths frame-to-frame jumps.
            y = Mathf.Lerp(previousY.Value, y, 0.5f);
        }
        previousY = y;
        ItemsRoot.anchoredPosition = new Vector2(0, y);
    }

    [ContextMenu("Initialize Text")]
    private void InitializeText()
    {
        // Index of the column that receives the next small line. It wraps with modulo, so at least
        // one column is required once a small line appears.
        int i = 0;
        StringBuilder mainTextBuilder = new StringBuilder();
        StringBuilder[] columnTextBuilders = new StringBuilder[Columns.Length];
        for (int j = 0; j < Columns.Length; j++)
        {
            columnTextBuilders[j] = new StringBuilder();
        }

        bool isFirstTitle = true;
        foreach(var line in CreditsDatabase.Instance.Items)
        {
            if (line.Format == CreditsFormats.Small)
            {
                // With 3 columns and 5 small lines, the columns receive 2, 2 and 1 lines. Small
                // lines never touch the main label.
                columnTextBuilders[i].AppendLine(line.Text);
                ++i;
                i %= Columns.Length;
            }
            else if (line.Format == CreditsFormats.Bold)
            {
                // Only the first bold line in the database gets the title markup. Every later bold
                // line uses the heading markup.
                if (isFirstTitle)
                {
                    mainTextBuilder.Append(TitleStart);
                    mainTextBuilder.Append(line.Text);
                    mainTextBuilder.Append(TitleEnd);
                    isFirstTitle = false;
                }
                else
                {
                    mainTextBuilder.Append(BoldStart);
                    mainTextBuilder.Append(line.Text);
                    mainTextBuilder.Append(BoldEnd);
                }
                mainTextBuilder.AppendLine();
            }
            else
            {
                mainTextBuilder.AppendLine(line.Text);
            }
        }

        MainText.text = mainTextBuilder.ToString();
        for (int j = 0; j < Columns.Length; j++)
        {
            Columns[j].text = columnTextBuilders[j].ToString();
        }
    }

    [ContextMenu("MoveToStart")]
    private void MoveToStart()
    {
        SetPosition(0);
    }

    [ContextMenu("MoveToEnd")]
    private void MoveToEnd()
    {
        SetPosition(1);
    }
}
