/*
 * Holds a single text-input service and forwards text entry requests to it. Without a service,
 * calls only log a warning.
 */
using System;

public class IMEManager
{
    private static IIMEService service;

    public static bool IsIMEDialogVisible
    {
        get { return service != null && service.IsVisible; }
    }

    public static void RegisterService(IIMEService ime)
    {
        // Replaces any earlier service; passing null unregisters it.
        service = ime;
    }

    public static void ShowTextInput(string currentText, string keybaordTitle, Action<string> callback)
    {
        if (service == null)
        {
            UnityEngine.Debug.LogWarning("No IME service registered");
            return;
        }
        service.ShowTextInput(currentText, keybaordTitle, callback);
    }
}
