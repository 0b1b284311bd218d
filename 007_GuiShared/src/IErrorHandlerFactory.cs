/*
 * Wraps actions of zero, one or two arguments into new actions tied to a ConditionLocations value
 * and an optional handler type. Invoke runs a parameterless action at once.
 */
using System;
using ToolControlSystem.Enums;

namespace GuiShared
{
    public interface IErrorHandlerFactory
    {
        Action Get(Action theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null);
        void Invoke(Action theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null);
        Action<T> Get<T>(Action<T> theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null);
        Action<T1, T2> Get<T1, T2>(Action<T1, T2> theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null);
    }
}
