/*
 * Adds nothing to BaseWindow; it gives the main menu's message window a component type of its own.
 */
using TMPro;
using UnityEngine;

public class MainMenuMessageWindow : BaseWindow
{
}
