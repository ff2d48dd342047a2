using System;
using System.IO;

namespace VirtualPuck.Streaming
{
    public class AudioFrame : IDisposable
    {
        public MemoryStream stream;

        public long ptsValue;

        private bool ptsValid = false;

        public AudioFrame(Int32 size)
        {
            // The buffer is publicly visible, so Buffer can return the same array through
            // GetBuffer; its length is fixed at size and the stream cannot grow past it.
            stream = new MemoryStream(new byte[size], 0, size, true, true);
        }
        public AudioFrame CloneFrame() {
            // The clone gets its own copy of the bytes, so the writer can refill this frame's
            // slot while the clone is being sent.
            AudioFrame clone = (AudioFrame)MemberwiseClone();
            clone.stream = new MemoryStream(stream.ToArray(), 0, stream.Capacity, true, true);
            return clone;
        }
        public void Reset()
        {
            // Only rewinds; old bytes stay in the buffer and are overwritten by the next write.
            stream.Position = 0;
            ptsValue = 0;
            ptsValid = false;

        }
        #region Dispose 

        private bool disposedValue;

        public bool IsPtsAssigned
        {
            get
            {
                return ptsValid;
            }
        }

        public long Pts
        {
            get
            {
                return ptsValue;
            }
            set
            {
                ptsValue = value;
                // Setting Pts marks it valid, even when the value is 0, so IsPtsAssigned can tell
                // an unset 0 apart from a real one.
                ptsValid = true;
            }
        }

        // This is the audio buffer
        public byte[] Buffer
        {
            // Returns the whole backing array, not just the written part; use stream.Position or
            // Length to know how many bytes are valid.
            get { return stream.GetBuffer(); }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                        stream = null;
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Do not change change this code.  Put clean-up code in Dispose(bool disposing) above
            Dispose(true);
        }

        #endregion Dispose

    }
}
