/*
 * Carries a failed request's error code and message to the handlers of a failure event.
 */
using System;

namespace Gallanix.ServerComms
{
    public class ResponseErrorArgs : EventArgs
    {
        public readonly int ErrorCode;
        public readonly string ErrorMessage;

        public ResponseErrorArgs(int code, string message)
        {
            ErrorCode = code;
            ErrorMessage = message;
        }
    }
}
