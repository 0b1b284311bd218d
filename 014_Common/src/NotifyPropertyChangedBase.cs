using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Common
{
    /// <summary>
    /// Base of the view models and display classes: raises PropertyChanged, and keeps the handlers
    /// it attached to other objects so that they can be detached again by object alone.
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private readonly Dictionary<INotifyPropertyChanged, List<PropertyChangedEventHandler>> mAttachedHandlers =
            new Dictionary<INotifyPropertyChanged, List<PropertyChangedEventHandler>>();

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Calls <paramref name="handler"/> on every property change of <paramref name="source"/>.
        /// </summary>
        protected void AddPropertyChangeHandler(INotifyPropertyChanged source, Action handler)
        {
            AddPropertyChangeHandler(source, (s, e) => handler());
        }

        protected void AddPropertyChangeHandler(INotifyPropertyChanged source, PropertyChangedEventHandler handler)
        {
            if (source == null)
            {
                return;
            }

            lock (mAttachedHandlers)
            {
                if (!mAttachedHandlers.TryGetValue(source, out var handlers))
                {
                    handlers = new List<PropertyChangedEventHandler>();
                    mAttachedHandlers.Add(source, handlers);
                }
                handlers.Add(handler);
            }
            source.PropertyChanged += handler;
        }

        /// <summary>
        /// Detaches every handler this object attached to <paramref name="source"/>.
        /// </summary>
        protected void RemovePropertyChangeHandler(INotifyPropertyChanged source)
        {
            if (source == null)
            {
                return;
            }

            List<PropertyChangedEventHandler> handlers;
            lock (mAttachedHandlers)
            {
                if (!mAttachedHandlers.TryGetValue(source, out handlers))
                {
                    return;
                }
                mAttachedHandlers.Remove(source);
            }
            handlers.ForEach(h => source.PropertyChanged -= h);
        }
    }
}
