/// <summary>
/// Storage contract for progress and settings: saves take a byte buffer, a length, a retry flag and
/// a StorageResults callback, while loads report through StorageLoadCallback.
/// </summary>
public interface IStorageService
{
    bool IsInitialized { get; }

    void SaveProgress(byte[] bytes, int length, bool isRetry, System.Action<StorageResults> callback);

    void LoadProgress(StorageLoadCallback callback);

    void SaveSettings(byte[] bytes, int length, bool isRetry, System.Action<StorageResults> callback);

    void LoadSettings(StorageLoadCallback callback);
}
