/*
 * Wraps one tactics save slot in one of two forms: bytes from a loaded save file, addressed by
 * HeaderData, or a live state and screenshot made in play. The state and PNG screenshot are
 * decoded only when asked and then cached. Saving copies already-encoded bytes straight into the
 * new file buffer where possible and encodes otherwise. HeaderData's addresses are then rewritten
 * to point into that buffer.
 */
using System;
using UnityEngine;

public class TacticsLazyLoader {
    public TacticsSaveState State { get; private set; }
    public Texture2D Screenshot { get; private set; }
    public TacticsSaveSlotFileData HeaderData;

    private byte[] buffer;
    private byte[] screenshotBuffer;

    public TacticsLazyLoader(byte[] buffer, TacticsSaveSlotFileData data) {
        this.buffer = buffer;
        this.HeaderData = data;

        // The PNG bytes are copied out at construction so they no longer depend on the file buffer
        // and can be written into the next save without re-encoding.
        if(this.HeaderData.Screenshot.Size > 0) {
            screenshotBuffer = new byte[this.HeaderData.Screenshot.Size];
            Array.Copy(buffer, this.HeaderData.Screenshot.Offset, screenshotBuffer, 0, this.HeaderData.Screenshot.Size);
        }
    }

    public TacticsLazyLoader(TacticsSaveState state, Texture2D screenshot) {
        this.State = state;
        this.Screenshot = screenshot;
    }

    public void LoadScreenshot() {
        if(Screenshot != null) {
            return;
        }
        if(HeaderData.Screenshot.Size == 0) {
            return;
        }
        var scrBuffer = new byte[HeaderData.Screenshot.Size];
        Array.Copy(buffer, HeaderData.Screenshot.Offset, scrBuffer, 0, HeaderData.Screenshot.Size);

        // The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded
        // image.
        Screenshot = new Texture2D(2, 2);
        Screenshot.LoadImage(scrBuffer);
    }

    public void LoadData(GameSerializationUtils serializer, Action<TacticsSaveState> callback) {
        // A cached or live state is returned at once, without going through the serializer.
        if (State != null) {
            callback(State);
            return;
        }
        serializer.DeserializeTacticsState(buffer, HeaderData.Data.Offset, HeaderData.Data.Size, (result) => {
            State = result;
            callback(result);
        });
    }

    public void SaveScreenshot(byte[] buffer, int start, Action<int> callback) {
        if(screenshotBuffer != null) {
            Array.Copy(screenshotBuffer, 0, buffer, start, screenshotBuffer.Length);
            HeaderData.Screenshot = new FileDataAddress(start, screenshotBuffer.Length);
            callback(HeaderData.Screenshot.Size);
            return;
        }
        // With no stored bytes and no texture the screenshot address is reset to empty, and 0 is
        // reported.
        if(Screenshot == null) {
            HeaderData.Screenshot = new FileDataAddress();
            callback(0);
            return;
        }
        screenshotBuffer = this.Screenshot.EncodeToPNG();
        Array.Copy(screenshotBuffer, 0, buffer, start, screenshotBuffer.Length);
        HeaderData.Screenshot = new FileDataAddress(start, screenshotBuffer.Length);
        callback(screenshotBuffer.Length);
    }

    public void SaveState(GameSerializationUtils serializer, byte[] buffer, int start, Action<int> callback) {
        // A slot that came from a file, or has been saved before, copies its compressed bytes as
        // they are instead of serializing again. It then moves to the new buffer.
        if(this.buffer != null) {
            Array.Copy(this.buffer, HeaderData.Data.Offset, buffer, start, HeaderData.Data.Size);
            UpdateData(buffer, start, HeaderData.Data.Size);
            callback(HeaderData.Data.Size);
            return;
        }
        serializer.SerializeTacticsState(State, (bytes, length) => {
            if(bytes != null) {
                Array.Copy(bytes, 0, buffer, start, length);
                HeaderData.Initlize(State);
                UpdateData(buffer, start, length);
                callback(length);
            }
            else {
                callback(0);
            }
        });
    }

    /// <summary>
    /// After this, later loads and saves of the slot read from the buffer just written, so that
    /// buffer must stay intact until the next save has copied out of it.
    /// </summary>
    private void UpdateData(byte[] buffer, int start, int length) {
        this.buffer = buffer;
        HeaderData.Data = new FileDataAddress(start, length);
    }
    
}
