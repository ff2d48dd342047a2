using System;

namespace MouseInfo
{
    /// <summary>
    /// The cursor shapes that GetCursorIconType tells apart; Other is any cursor not listed.
    /// </summary>
    public enum CursorIconType
    {
        Arrow,
        IBeam,
        Wait,
        Cross,
        UpArrow,
        SizeNWSE,
        SizeNESW,
        SizeWE,
        SizeNS,
        SizeAll,
        No,
        Hand,
        AppStarting,
        Help,
        Other
    }

    public class MouseInfoProvider : IDisposable
    {
        unsafe private tagCURSORINFO* info;

        /// <summary>
        /// The IDC_ resource ids of the shapes, in the order of CursorIconType.
        /// </summary>
        private static readonly int[] CursorIds =
            { 32512, 32513, 32514, 32515, 32516, 32642, 32643, 32644, 32645, 32646, 32648, 32649, 32650, 32651 };

        public unsafe MouseInfoProvider()
        {
            info = (tagCURSORINFO*)NativeMethods.malloc((uint)sizeof(tagCURSORINFO));
            info->cbSize = (uint)sizeof(tagCURSORINFO);
        }

        /// <summary>
        /// Reads the current cursor and compares its handle with the system cursors.
        /// </summary>
        public unsafe CursorIconType GetCursorIconType()
        {
            if (NativeMethods.GetCursorInfo(info) == 0)
                return CursorIconType.Other;
            for (int i = 0; i < CursorIds.Length; i++)
            {
                if (info->hCursor == NativeMethods.LoadCursor(IntPtr.Zero, CursorIds[i]))
                    return (CursorIconType)i;
            }
            return CursorIconType.Other;
        }

        /// <summary>
        /// Frees the native cursor info block. It must not be called again on the same pointer.
        /// </summary>
        unsafe private void ReleaseInfo()
        {
            NativeMethods.free(info);
        }

        /// <summary>
        /// The native block is freed only on the disposing path; finalization does not free it. The
        /// pointer is cleared, so a second Dispose frees nothing.
        /// </summary>
        protected virtual unsafe void Dispose(bool disposing)
        {
            if (disposing)
            {
                NativeMethods.free(info);
                info = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
