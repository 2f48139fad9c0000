/*
 * Storage service whose load and save calls do nothing and never invoke their callbacks. It always
 * reports itself as neither initialized nor busy.
 */
using System;

public class PS4StorageService : IStorageService
{
    private bool isInitialized;
    private const string progressFileName = "Progress";
    private const string settingsFileName = "Settings";
    public static bool IsBusy
    {
        get { return false; }
    }

    public bool IsInitialized { get { return false; } }

    /// <summary>
    /// The callback is not called, so a caller waiting on it gets no answer.
    /// </summary>
    void IStorageService.LoadProgress(StorageLoadCallback callback)
    {
    }

    void IStorageService.LoadSettings(StorageLoadCallback callback)
    {
    }

    void IStorageService.SaveProgress(byte[] bytes, Int32 length, bool isRetry, Action<StorageResults> callback)
    {
    }

    void IStorageService.SaveSettings(byte[] bytes, Int32 length, bool isRetry, Action<StorageResults> callback)
    {
    }
}
