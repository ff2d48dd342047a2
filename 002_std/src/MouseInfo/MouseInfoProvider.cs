using System;
using System.Runtime.InteropServices;

namespace MouseInfo
{
    public class MouseInfoProvider : IDisposable
    {
        unsafe private tagCURSORINFO* info;

        /// <summary>
        /// Frees the native cursor info block. It must not be called again on the same pointer.
        /// </summary>
        unsafe private void ReleaseInfo()
        {
            Module1.free(info);
        }

        /// <summary>
        /// The native block is freed only on the disposing path; finalization does not free it.
        /// </summary>
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
                Module1.free(info);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
