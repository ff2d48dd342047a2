/*
 * Assignment hook for a payload without state; it does nothing.
 */
namespace std
{
    internal struct TrivialAssignPayload
    {
        public static unsafe void AssignNoOp(TrivialAssignPayload* target, TrivialAssignPayload* source)
        {
        }
    }
}
