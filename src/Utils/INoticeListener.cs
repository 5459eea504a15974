/*
 * Receiver of NoticeProducer events: the event type and its parameters.
 */
namespace Utils
{
    public interface INoticeListener<T>
    {
        void Notify(T type, EventData data);
    }
}
