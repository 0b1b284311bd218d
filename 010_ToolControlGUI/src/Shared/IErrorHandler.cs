/*
 * A single entry point for passing an exception to a handler.
 */
using System;

namespace ToolControlGUI.Shared
{
    public interface IErrorHandler
    {
        void HandleError(Exception ex);
    }
}
