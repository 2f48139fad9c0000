/*
 * Forwards progress and settings saves and loads to one storage service. The service is chosen
 * once, when the class initializes, from the running platform: PS4StorageService on PS4 and
 * StandaloneStorageService everywhere else.
 */
using System;
using UnityEngine;

// Saves and loads the progress and settings files through the storage service of the platform.
public static class GameStorageManager
{
    private static readonly IStorageService service = Application.platform == RuntimePlatform.PS4
        ? (IStorageService)new PS4StorageService()
        : new StandaloneStorageService();

    public static bool IsInitialized => service.IsInitialized;

    public static void SaveProgress(byte[] bytes, int length, bool isRetry, Action<StorageResults> callback)
    {
        service.SaveProgress(bytes, length, isRetry, callback);
    }

    public static void LoadProgress(StorageLoadCallback callback)
    {
        service.LoadProgress(callback);
    }

    public static void SaveSettings(byte[] bytes, bool isRetry, Action<StorageResults> callback)
    {
        // Settings are passed with the full buffer length, whereas SaveProgress lets the caller
        // give a length shorter than its buffer.
        service.SaveSettings(bytes, bytes.Length, isRetry, callback);
    }

    public static void LoadSettings(StorageLoadCallback callback)
    {
        service.LoadSettings(callback);
    }
}
