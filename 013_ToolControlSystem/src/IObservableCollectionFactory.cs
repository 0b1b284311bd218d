/*
 * Declares a factory for ObservableCollectionRangeBase instances, either empty or filled from a
 * list, optionally taking a callback over the collection.
 */
using System;
using System.Collections.Generic;
using Common;

namespace ToolControlSystem
{
    public interface IObservableCollectionFactory
    {
        ObservableCollectionRangeBase<T> Create<T>();
        ObservableCollectionRangeBase<T> Create<T>(Action<ICollection<T>> postModifyReadOnlyAction = null);
        ObservableCollectionRangeBase<T> Create<T>(List<T> collection, Action<ICollection<T>> postModifyReadOnlyAction = null);
    }

}
