/*
 * Unmanaged callback signature: takes a pointer and a byte, returns a 32-bit int.
 */
using MediaTimer;
using System.Runtime.InteropServices;


[return: MarshalAs(UnmanagedType.I4)]
internal unsafe delegate int MediaTimerDelegate(void* param, byte unused);
