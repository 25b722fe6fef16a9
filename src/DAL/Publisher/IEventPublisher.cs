using Encore.DAL.Publisher.Events;

namespace Encore.DAL.Publisher
{
    /// <summary>
    /// Publishes framework events.
    /// </summary>
    public interface IEventPublisher
    {
        void Publish(TherapyDataReceivedEvent evt);
    }
}
