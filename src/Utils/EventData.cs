namespace Utils
{
    /// <summary>
    /// The parameters an event was fired with, read by index or by EventKey.
    /// </summary>
    public class EventData
    {
        private readonly object[] _parameters;

        public EventData(object[] parameters)
        {
            _parameters = parameters;
        }

        public T Get<T>(int index)
        {
            return (T) _parameters[index];
        }

        public T Get<T>(EventKey key)
        {
            return Get<T>((int) key);
        }
    }
}
