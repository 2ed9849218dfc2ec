/*
 * A single static Action slot shared process-wide, null until some code assigns it.
 */
using System;

namespace BrireTo.IQ.Handles
{
    internal class ActionEvent
    {
        public static Action Reconnect;
    }
}
