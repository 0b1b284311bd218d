/*
 * Builds ICommand objects from an action, a ConditionLocations value, an optional HandlerType and
 * a logging flag. The generic overloads watch one to four property expressions on a sender, and a
 * selector combines their current values into the CanExecute result. RefreshCommandCanExecute asks
 * for that state to be re-evaluated.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using ToolControlSystem.Enums;

namespace GuiShared
{
    public interface ICommandFactory
    {
        /// <summary>
        /// Each overload defaults to HandlerType.DisplayOverlay_Background with writeToLog true;
        /// the handler type is nullable, so null may also be passed.
        /// </summary>
        ICommand Create<TSender, T1>(Action<Object> execute, TSender canExecuteSender, Expression<Func<TSender, T1>> canExecuteProperty1,
            Func<T1, bool> canExecuteSelector, ConditionLocations location, HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background,
            bool writeToLog = true)
            where TSender : class;

        /// <summary>
        /// The selector's parameters follow the expressions in order: T1 comes from
        /// canExecuteProperty1 and T2 from canExecuteProperty2.
        /// </summary>
        ICommand Create<TSender, T1, T2>(Action<Object> execute, TSender canExecuteSender, Expression<Func<TSender, T1>> canExecuteProperty1, 
            Expression<Func<TSender, T2>> canExecuteProperty2, Func<T1, T2, bool> canExecuteSelector, ConditionLocations location,
            HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background, bool writeToLog = true)
            where TSender : class;

        ICommand Create<TSender, T1, T2, T3>(Action<Object> execute, TSender canExecuteSender, Expression<Func<TSender, T1>> canExecuteProperty1,
            Expression<Func<TSender, T2>> canExecuteProperty2, Expression<Func<TSender, T3>> canExecuteProperty3, Func<T1, T2, T3,bool> canExecuteSelector,
            ConditionLocations location, HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background, bool writeToLog = true)
            where TSender : class;

        ICommand Create<TSender, T1, T2, T3, T4>(Action<Object> execute, TSender canExecuteSender, Expression<Func<TSender, T1>> canExecuteProperty1,
            Expression<Func<TSender, T2>> canExecuteProperty2, Expression<Func<TSender, T3>> canExecuteProperty3, Expression<Func<TSender, T4>> canExecuteProperty4,
            Func<T1, T2, T3, T4, bool> canExecuteSelector, ConditionLocations location, HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background,
            bool writeToLog = true)
            where TSender : class;

        /// <summary>
        /// This overload has no sender or expressions; it takes a fixed canExecute flag, true by
        /// default, instead of watched properties.
        /// </summary>
        ICommand Create(Action<Object> execute, ConditionLocations location, HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background,
            bool writeToLog = true, bool canExecute = true);

        void RefreshCommandCanExecute();
    }
}
