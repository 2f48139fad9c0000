/*
 * Text input service that takes default text, a title and a string callback, and reports whether
 * it is visible.
 */
using System;

public interface IIMEService
{
    bool IsVisible { get; }

    void ShowTextInput(string defaultText, string keybaordTitle, Action<string> callback);
}
