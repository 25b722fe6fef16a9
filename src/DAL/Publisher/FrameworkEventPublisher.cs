using Encore.DAL.Publisher.Events;
using Encore.DAL.SqlServer;

namespace Encore.DAL.Publisher
{
    /// <summary>
    /// Publishes framework events into the database's event table.
    /// </summary>
    public class FrameworkEventPublisher : IEventPublisher
    {
        public void Publish(TherapyDataReceivedEvent evt)
        {
            Database.Current.PublishedEvents.Add(evt);
        }
    }
}
