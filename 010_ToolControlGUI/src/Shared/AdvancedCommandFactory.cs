/*
 * Builds AdvancedCommand instances that all share the error handler factory given at construction,
 * with CanExecute derived from one to four properties of a sender object or from a fixed flag.
 * Each property expression is compiled once when the command is created. Every later CanExecute
 * query calls the compiled getters on the sender and passes their values to the selector, so the
 * result follows the sender's current state. RefreshCommandCanExecute asks WPF to query the
 * commands again after such state changes.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class AdvancedCommandFactory : ICommandFactory
    {
        #region Construction...
        public AdvancedCommandFactory(IErrorHandlerFactory errorHandlerFactory)
        {
            mErrorHandlerFactory = errorHandlerFactory;
        }
        #endregion

        #region Create Commands...

        /// <summary>
        /// Creates command specifying CanExecute property from one property of object, with no required allowed value custom value argument.
        /// </summary>
        public ICommand Create<TSender, T1>(Action<object> execute,
            TSender canExecuteSender,
            Expression<Func<TSender, T1>> canExecuteProperty1,
            Func<T1, bool> canExecuteSelector,
            ConditionLocations location, HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background, bool writeToLog = true)
            where TSender : class
        {
            // Compiled here, outside the CanExecute lambda, so each query only invokes a delegate
            // instead of compiling the expression tree again.
            var property1Getter = canExecuteProperty1.Compile();

            // Location, handler type override and log flag go to the command, which uses them on
            // each Execute. The lambda ignores its parameter x and reads only the captured sender;
            // e.g. with a getter returning true and selector x => x, the command is enabled
            // exactly while that property is true.
            return new AdvancedCommand(mErrorHandlerFactory, location, handlerTypeOverride, writeToLog)
            {
                ExecuteDelegate = execute,
                CanExecuteDelegate = x => { return canExecuteSelector(property1Getter(canExecuteSender)); },
            };
        }

        /// <summary>
        /// Creates command specifying CanExecute property from two properties of object, with no required allowed value custom value argument.
        /// </summary>
        public ICommand Create<TSender, T1, T2>(Action<object> execute,
            TSender canExecuteSender,
            Expression<Func<TSender, T1>> canExecuteProperty1,
            Expression<Func<TSender, T2>> canExecuteProperty2,
            Func<T1, T2, bool> canExecuteSelector,
            ConditionLocations location, HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background, bool writeToLog = true)
            where TSender : class
        {

            var property1Getter = canExecuteProperty1.Compile();
            var property2Getter = canExecuteProperty2.Compile();

            // Both getters are read on every query before the selector combines them; e.g. values
            // true and false with selector (x, y) => x && y give false, so the command is
            // disabled.
            return new AdvancedCommand(mErrorHandlerFactory, location, handlerTypeOverride, writeToLog)
            {
                ExecuteDelegate = execute,
                CanExecuteDelegate = x => { return canExecuteSelector(property1Getter(canExecuteSender), property2Getter(canExecuteSender)); }
            };
        }

        /// <summary>
        /// Creates command specifying CanExecute property from three properties of object, with no required allowed value custom value argument.
        /// </summary>
        public ICommand Create<TSender, T1, T2, T3>(Action<object> execute,
            TSender canExecuteSender,
            Expression<Func<TSender, T1>> canExecuteProperty1,
            Expression<Func<TSender, T2>> canExecuteProperty2,
            Expression<Func<TSender, T3>> canExecuteProperty3,
            Func<T1, T2, T3, bool> canExecuteSelector,
            ConditionLocations location, HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background, bool writeToLog = true)
            where TSender : class
        {

            var property1Getter = canExecuteProperty1.Compile();
            var property2Getter = canExecuteProperty2.Compile();
            var property3Getter = canExecuteProperty3.Compile();

            // Same pattern with three getters; all three are evaluated as arguments on each query,
            // even when the first alone would decide the selector's result.
            return new AdvancedCommand(mErrorHandlerFactory, location, handlerTypeOverride, writeToLog)
                {ExecuteDelegate = execute,
                    CanExecuteDelegate =
                        x => {return canExecuteSelector(property1Getter(canExecuteSender), property2Getter(canExecuteSender), property3Getter(canExecuteSender));}};
        }

        /// <summary>
        /// Creates command specifying CanExecute property from four properties of object, with no required allowed value custom value argument.
        /// </summary>
        public ICommand Create<TSender, T1, T2, T3, T4>(Action<object> execute,
            TSender canExecuteSender,
            Expression<Func<TSender, T1>> canExecuteProperty1,
            Expression<Func<TSender, T2>> canExecuteProperty2,
            Expression<Func<TSender, T3>> canExecuteProperty3,
            Expression<Func<TSender, T4>> canExecuteProperty4,
            Func<T1, T2, T3, T4, bool> canExecuteSelector,
            ConditionLocations location, HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background, bool writeToLog = true)
            where TSender : class
        {

            var property1Getter = canExecuteProperty1.Compile();
            var property2Getter = canExecuteProperty2.Compile();
            var property3Getter = canExecuteProperty3.Compile();
            var property4Getter = canExecuteProperty4.Compile();

            return new AdvancedCommand(mErrorHandlerFactory, location, handlerTypeOverride, writeToLog)
            {
                ExecuteDelegate = execute,
                CanExecuteDelegate =
                        x =>
                        {
                            // All four getter results are computed before the selector runs, so a
                            // getter that throws makes the whole CanExecute query throw.
                            return canExecuteSelector(property1Getter(canExecuteSender),
                                property2Getter(canExecuteSender), property3Getter(canExecuteSender),
                                property4Getter(canExecuteSender));
                        }
            };
        }


        /// <summary>
        /// Creates command with a fixed CanExecute value.
        /// </summary>
        public ICommand Create(Action<object> execute,
            ConditionLocations location, HandlerType? handlerTypeOverride = HandlerType.DisplayOverlay_Background, bool writeToLog = true, bool canExecute = true)
        {
            // canExecute is captured once, so apart from the running guard in
            // AdvancedCommand.CanExecute this command's enabled state is fixed for its lifetime.
            return new AdvancedCommand(mErrorHandlerFactory, location, handlerTypeOverride, writeToLog)
            {
                ExecuteDelegate = execute,
                CanExecuteDelegate = x => canExecute,
            };
        }

        #endregion

        #region ReRegister Commands For CanExecute Events

        /// <summary>
        /// Refreshes all commands to be re-evaluated for their CanExecuteDelegate state.
        /// </summary>
        public void RefreshCommandCanExecute()
        {
            // Queued with BeginInvoke on the UI dispatcher, so it returns without waiting; when
            // Application.Current is null nothing is queued.
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Makes WPF raise RequerySuggested, so commands hooked to CommandManager get their
                // CanExecute queried again.
                CommandManager.InvalidateRequerySuggested();
            }));
        }

        #endregion

        #region Private Fields...

        /// <summary>
        /// Set only in the constructor and passed to every command this factory creates.
        /// </summary>
        private IErrorHandlerFactory mErrorHandlerFactory;

        #endregion
    }
}
