/// <summary>
/// Load callback that receives a byte buffer, a length and a StorageResults outcome.
/// </summary>
public delegate void StorageLoadCallback(byte[] bytes, int length, StorageResults result);
