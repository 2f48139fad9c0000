/// <summary>
/// Storage outcomes, with Success as 0 followed by five other results.
/// </summary>
public enum StorageResults
{
    Success,
    FileNotFound,
    NotEnoughSpace,
    NotInitialized,
    OtherError,
    FileCorrupted
}
