/*
 * Saves and loads progress and settings, each in its own file, and answers each request through
 * the callback before returning. Save writes the data and its hash to a temporary file, flushes it
 * to disk, then moves it over the old file, so a failed write leaves the previous file whole. Load
 * hands back the file's bytes with the data length, or a null buffer, length 0 and the failure.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;

// Keeps the files in the persistent data folder, each followed by a hash of its bytes: a file whose hash doesn't
// match (cut short or altered) reads back as corrupted.
public class StandaloneStorageService : IStorageService
{
    private const string progressFileName = "Progress";
    private const string settingsFileName = "Settings";
    /// <summary>
    /// SHA-256 hash size in bytes.
    /// </summary>
    private const int hashLength = 32;

    public bool IsInitialized { get { return true; } }

    void IStorageService.SaveProgress(byte[] bytes, int length, bool isRetry, Action<StorageResults> callback)
    {
        callback(Save(progressFileName, bytes, length));
    }

    void IStorageService.LoadProgress(StorageLoadCallback callback)
    {
        Load(progressFileName, callback);
    }

    void IStorageService.SaveSettings(byte[] bytes, int length, bool isRetry, Action<StorageResults> callback)
    {
        callback(Save(settingsFileName, bytes, length));
    }

    void IStorageService.LoadSettings(StorageLoadCallback callback)
    {
        Load(settingsFileName, callback);
    }

    private static StorageResults Save(string fileName, byte[] bytes, int length)
    {
        try
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            string path = Path.Combine(Application.persistentDataPath, fileName);
            using (FileStream file = File.Create(path + ".tmp"))
            {
                file.Write(bytes, 0, length);
                file.Write(SHA256.HashData(new ReadOnlySpan<byte>(bytes, 0, length)));
                file.Flush(true);
            }
            File.Move(path + ".tmp", path, true);
            return StorageResults.Success;
        }
        catch (Exception)
        {
            return StorageResults.OtherError;
        }
    }

    private static void Load(string fileName, StorageLoadCallback callback)
    {
        string path = Path.Combine(Application.persistentDataPath, fileName);
        // A missing file is FileNotFound, kept apart from OtherError and FileCorrupted.
        if (!File.Exists(path))
        {
            callback(null, 0, StorageResults.FileNotFound);
            return;
        }

        byte[] bytes;
        try
        {
            bytes = File.ReadAllBytes(path);
        }
        catch (Exception)
        {
            callback(null, 0, StorageResults.OtherError);
            return;
        }

        // The data length is the file length minus the hash: a 1,056-byte file holds 1,024 bytes,
        // and a file under 32 bytes gives a negative length and reads as corrupted.
        int length = bytes.Length - hashLength;
        if (length < 0 || !SHA256.HashData(new ReadOnlySpan<byte>(bytes, 0, length)).AsSpan().SequenceEqual(new ReadOnlySpan<byte>(bytes, length, hashLength)))
        {
            callback(null, 0, StorageResults.FileCorrupted);
            return;
        }
        // The buffer still ends with the hash; only its first length bytes are data.
        callback(bytes, length, StorageResults.Success);
    }
}
