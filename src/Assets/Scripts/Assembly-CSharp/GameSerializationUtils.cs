/*
 * Converts GameState and TacticsSaveState to and from compressed XML bytes on a thread-pool
 * thread, then delivers the result on the main thread through CoroutineScheduler. Each call stores
 * its callback in a field and queues a worker, and the workers share one 20 MB buffer per
 * instance. For that reason callers chain calls so one callback arrives before the next call. Text
 * is written and read as UTF-16 (Encoding.Unicode), and a failure is logged and reported as null,
 * with a length of 0 for serialization.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;

public class GameSerializationUtils {
    private static XmlSerializer gameSerializer = new XmlSerializer(typeof(GameState));
    private static XmlSerializer saveSlotSerializer = new XmlSerializer(typeof(TacticsSaveState));
    public bool IsBusy { get; private set; }

    private byte[] internalBuffer = new byte[20 * 1024 * 1024];
    private Action<byte[], int> gameStateSerializationCallback;
    private Action<GameState> gameStateDeserializationCallback;
    private byte[] bufferToDeserialize;

    private Action<byte[], int> tacticsSerializationCallback;
    private Action<TacticsSaveState> tacticsDeserializationCallback;

    public void SerializeGameState(GameState state, Action<byte[], int> callback) {
        IsBusy = true;
        CoroutineScheduler.Initialize();
        gameStateSerializationCallback = callback;
        ThreadPool.QueueUserWorkItem(SerializeGameStateInThread, state);
    }

    public void DeserializeGameState(byte[] buffer, int start, int length, Action<GameState> callback) {
        IsBusy = true;
        CoroutineScheduler.Initialize();
        gameStateDeserializationCallback = callback;
        // The source buffer is kept in a field, and only start and length travel to the worker.
        // The bytes must stay unchanged until the callback runs.
        bufferToDeserialize = buffer;
        ThreadPool.QueueUserWorkItem(DeserializeGameStateInThread, new Tuple<int, int>(start, length));
    }

    public void SerializeTacticsState(TacticsSaveState state, Action<byte[], int> callback) {
        IsBusy = true;
        tacticsSerializationCallback = callback;
        ThreadPool.QueueUserWorkItem(SerializeTacticsSaveStateInThread, state);
    }

    public void DeserializeTacticsState(byte[] buffer, int start, int length, Action<TacticsSaveState> callback) {
        IsBusy = true;
        tacticsDeserializationCallback = callback;
        bufferToDeserialize = buffer;
        ThreadPool.QueueUserWorkItem(DeserializeTacticsSaveStateInThread, new Tuple<int, int>(start, length));
    }

    /// <summary>
    /// With DtdProcessing.Prohibit a document containing a DTD makes the reader throw, and a null
    /// resolver means no external resources are fetched. The catch then reports null.
    /// </summary>
    private static XmlReader CreateSafeReader(TextReader reader) {
        XmlReaderSettings settings = new XmlReaderSettings();
        settings.DtdProcessing = DtdProcessing.Prohibit;
        settings.XmlResolver = null;
        return XmlReader.Create(reader, settings);
    }

    private void SerializeGameStateInThread(object obj) {
        try {
            int compressedLength;
            GameState state = obj as GameState;
            // The whole shared buffer is zeroed before writing, so no bytes from an earlier,
            // longer document remain.
            Array.Clear(internalBuffer, 0, internalBuffer.Length);
            MyMemoryStream stream = new MyMemoryStream(internalBuffer);
            // Disposing the writer flushes its pending text into the buffer before the written
            // length is read for compression.
            using(var writer = new StreamWriter(stream, Encoding.Unicode)) {
                gameSerializer.Serialize(writer, state);
            }
            // Only the first stream.Length bytes are compressed. The callback gets the
            // compressor's array plus compressedLength, since the array may be longer than the
            // data.
            var compressedBuffer = MemoryCompressor.Compress(internalBuffer, (int)stream.Length, out compressedLength);
            // IsBusy is cleared on the worker thread, before the callback is posted to the main
            // thread.
            IsBusy = false;
            CoroutineScheduler.RunOnMainThread(() => gameStateSerializationCallback(compressedBuffer, compressedLength));
        }
        catch (Exception e) {
            IsBusy = false;
            Debug.LogException(e);
            CoroutineScheduler.RunOnMainThread(() => gameStateSerializationCallback(null, 0));
        }
    }

    private void DeserializeGameStateInThread(object obj) {
        Tuple<int, int> tuple = obj as Tuple<int, int>;
        int start = tuple.Item1;
        int length = tuple.Item2;
        
        try {
            MemoryStream stream;
            // Decompresses the slice into the shared buffer. The returned count bounds the stream,
            // so zeroed bytes past it are not parsed.
            int uncompressedLength = MemoryCompressor.Decompress(bufferToDeserialize, start, length, internalBuffer);
            stream = new MemoryStream(internalBuffer, 0, uncompressedLength);
            using (var reader = new StreamReader(stream, Encoding.Unicode))
            using (var xmlReader = CreateSafeReader(reader)) {
                GameState result = gameSerializer.Deserialize(xmlReader) as GameState;
                IsBusy = false;
                CoroutineScheduler.RunOnMainThread(() => gameStateDeserializationCallback(result));
            }
        }
        catch (Exception e) {
            Debug.LogException(e);
            IsBusy = false;
            CoroutineScheduler.RunOnMainThread(() => gameStateDeserializationCallback(null));
        }
    }

    private void SerializeTacticsSaveStateInThread(object obj) {
        try {
            int compressedLength;
            TacticsSaveState state = obj as TacticsSaveState;
            Array.Clear(internalBuffer, 0, internalBuffer.Length);
            MyMemoryStream stream = new MyMemoryStream(internalBuffer);
            using (var writer = new StreamWriter(stream, Encoding.Unicode)) {
                saveSlotSerializer.Serialize(writer, state);
            }
            var compressed = MemoryCompressor.Compress(internalBuffer, (int)stream.Length, out compressedLength);
            IsBusy = false;
            CoroutineScheduler.RunOnMainThread(() => tacticsSerializationCallback(compressed, compressedLength));
        }
        catch (Exception e) {
            Debug.LogException(e);
            IsBusy = false;
            CoroutineScheduler.RunOnMainThread(() => tacticsSerializationCallback(null, 0));
        }
    }

    private void DeserializeTacticsSaveStateInThread(object obj) {
        Tuple<int, int> tuple = obj as Tuple<int, int>;
        int start = tuple.Item1;
        int length = tuple.Item2;
        try {
            MemoryStream stream;
            int uncompressedLength = MemoryCompressor.Decompress(bufferToDeserialize, start, length, internalBuffer);
            stream = new MemoryStream(internalBuffer, 0, uncompressedLength);
            
            using (var reader = new StreamReader(stream, Encoding.Unicode))
            using (var xmlReader = CreateSafeReader(reader)) {
                TacticsSaveState result = saveSlotSerializer.Deserialize(xmlReader) as TacticsSaveState;
                IsBusy = false;
                CoroutineScheduler.RunOnMainThread(() => tacticsDeserializationCallback(result));
            }
        }
        catch (Exception e) {
            Debug.LogException(e);
            IsBusy = false;
            CoroutineScheduler.RunOnMainThread(() => tacticsDeserializationCallback(null));
        }
    }
}
