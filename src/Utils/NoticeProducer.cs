using System.Collections.Generic;

namespace Utils
{
    /// <summary>
    /// Fires events to its listeners at once, in the order they were added. A listener may fire
    /// further events while it is notified; those are delivered before the first call returns.
    /// </summary>
    public class NoticeProducer<T>
    {
        private readonly List<INoticeListener<T>> _listeners = new List<INoticeListener<T>>();

        public void AddListener(INoticeListener<T> listener)
        {
            _listeners.Add(listener);
        }

        public void RemoveListener(INoticeListener<T> listener)
        {
            _listeners.Remove(listener);
        }

        public void FireEvent(T type, params object[] parameters)
        {
            var data = new EventData(parameters);
            var listeners = _listeners.ToArray();
            for (var i = 0; i < listeners.Length; i++)
            {
                listeners[i].Notify(type, data);
            }
        }
    }
}
