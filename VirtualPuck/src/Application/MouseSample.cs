/*
 * Five ints laid out in order with one-byte packing: 20 bytes, no padding.
 */
using System.Runtime.InteropServices;

namespace VirtualPuck.Application
{
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    struct MouseSample
    {
        public int Width;
        public int Height;
        public int X;
        public int Y;
        public int CursorType;
    }
}
