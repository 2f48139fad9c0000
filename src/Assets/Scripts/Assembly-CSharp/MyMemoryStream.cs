using System.IO;

// A stream that writes into the given buffer from its start. Closing it (as a writer does when it is disposed)
// leaves it open, so that the length written can still be read.
public class MyMemoryStream : MemoryStream {
    public MyMemoryStream(byte[] buffer) : base(buffer) {
        SetLength(0);
    }

    protected override void Dispose(bool disposing) {
    }
}
