/*
 * Copy hook for a payload without state; it does nothing.
 */
namespace std
{
    internal struct TrivialCopyPayload
    {
        public static unsafe void CopyNoOp(TrivialCopyPayload* target, TrivialCopyPayload* source)
        {
        }
    }
}
