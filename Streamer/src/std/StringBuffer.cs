/*
 * A 28-byte block handled through raw offsets. InitializeFrom writes the same reset values that
 * Release leaves, then assign copies source from position 0 with count uint.MaxValue. Release
 * calls delete on the first int only when the int at offset 20 is at least 8.
 */
using System.Runtime.InteropServices;

namespace std
{
    [StructLayout(LayoutKind.Sequential, Size=28)]
    internal struct StringBuffer
    {
        public static unsafe void InitializeFrom(StringBuffer* target, StringBuffer* source)
        {
            *((int*) ((byte*) target + 20)) = 7;
            *((int*) ((byte*) target + 0x10)) = 0;
            *((short*) target) = 0;
            NativeMethods.assign(target, source, 0, uint.MaxValue);
        }

        public static unsafe void Release(StringBuffer* buffer)
        {
            if (8 <= ((uint) (*((int*) ((byte*) buffer + 20)))))
            {
                NativeMethods.@delete(*((int*) buffer));
            }
            *((int*) ((byte*) buffer + 20)) = 7;
            *((int*) ((byte*) buffer + 0x10)) = 0;
            *((short*) buffer) = 0;
        }
    }
}
