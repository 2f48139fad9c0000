using TMPro;
using UIWidgets;
using UnityEngine;

public class MainMenuMessageWindow : BaseWindow
{
}
