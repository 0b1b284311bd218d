/*
 * Base for the tambour serial commands. Subclasses set Payload, which is sent as ASCII with a
 * trailing carriage return. A reply that echoes Payload then decides the outcome. Reply parsing
 * fills mConditionResult and mStatusString. Finished hands InvokeCallback to BaseExceptionHelper,
 * which passes both values to the callback. Subclasses override the parsing or the callback to
 * shape their result.
 */
using System;
using Common;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    abstract class AbstractRotaryTambourCommand : AbstractDralaNixCommandProvider
    {
        protected Action<ConditionCodes, string> mCallback;
        protected const string OK_RESPONSE = "-OK";
        protected const string ERROR_RESPONSE = "-E";
        protected string mStatusString = string.Empty;
        /// <summary>
        /// Starts as Timeout. It stays Timeout when no echo arrives, or when the echoed reply has
        /// neither an error marker nor an ok marker.
        /// </summary>
        internal ConditionCodes mConditionResult = ConditionCodes.Timeout;

        protected AbstractRotaryTambourCommand(Action<ConditionCodes, string> callback, bool logSuccessResponse = true, bool logAllResponses = true, bool logCommandSend = true, int timeoutMillisecs = 1000) : base(null, logSuccessResponse, logAllResponses, logCommandSend, timeoutMillisecs)
        {
            mCallback = callback;
        }

        public override byte[] GetCommandPayload()
        {
            if (LogCommandSend)
                Log.Write("Sending " + Payload);
            return System.Text.Encoding.ASCII.GetBytes(Payload + "\r");
        }

        protected override bool ProcessResponseInternal(string response)
        {
            if (response.StartsWith(Payload))
            {
                // The error check runs first, so a reply containing both "-E" and "-OK" counts as
                // an error.
                if (IsErrorResponse(response))
                {
                    return true;
                }

                if (IsResponseAccepted(response))
                {
                    mConditionResult = ConditionCodes.Success;
                    // Keeps the text between the echo and the trailing ok marker, which assumes
                    // "-OK" ends the reply. For example, Payload "RVN" and reply "RVN1.23-OK" give
                    // Substring(3, 10 - 6) = "1.23".
                    mStatusString = response.Substring(Payload.Length, response.Length - (Payload.Length + OK_RESPONSE.Length));
                }

                return true;
            }
            return false;
        }

        protected virtual bool IsResponseAccepted(string response)
        {
            return response.Contains(OK_RESPONSE);
        }

        protected virtual bool IsErrorResponse(string response)
        {
            if (response.Contains(ERROR_RESPONSE))
            {
                mConditionResult = ConditionCodes.DralaNixNotEquipped;
                return true;
            }

            return false;
        }

        public override void Finished()
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(InvokeCallback);
        }

        protected virtual void InvokeCallback()
        {
            mCallback?.Invoke(mConditionResult, mStatusString);
        }
    }
}
