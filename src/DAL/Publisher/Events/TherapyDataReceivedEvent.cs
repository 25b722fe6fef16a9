using System;

namespace Encore.DAL.Publisher.Events
{
    /// <summary>
    /// Published when a patient's therapy data was stored.
    /// </summary>
    public class TherapyDataReceivedEvent
    {
        public TherapyDataReceivedEvent(Guid interactionGuid, Guid patientGuid)
        {
            InteractionGuid = interactionGuid;
            PatientGuid = patientGuid;
        }

        public Guid InteractionGuid { get; private set; }
        public Guid PatientGuid { get; private set; }
    }
}
