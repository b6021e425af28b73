using System;
using System.Collections.Specialized;
using System.Windows;

namespace Sharp.UnusedReferences.DataObjects
{
    /// <summary>
    /// Listener for CollectionChangedEventManager, which holds it weakly; each collection-changed
    /// event it delivers is raised again as CollectionChangedEvent.
    /// </summary>
    class WeakEventListener : IWeakEventListener
    {
        public event NotifyCollectionChangedEventHandler CollectionChangedEvent;

        public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
        {
            if (managerType != typeof(CollectionChangedEventManager))
            {
                return false;
            }
            if (CollectionChangedEvent != null)
            {
                CollectionChangedEvent(sender, (NotifyCollectionChangedEventArgs)e);
            }
            return true;
        }
    }
}
