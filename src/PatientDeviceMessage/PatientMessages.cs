using System;
using Encore.DAL.SqlServer;
using Encore.PatientDeviceMessage.Contract;

namespace Encore.PatientDeviceMessage
{
    /// <summary>
    /// Reads patients' message interactions and records device clears on them.
    /// </summary>
    public class PatientMessages : IRetrievePatientMessages, IProcessPatientMessages
    {
        public MessageInteraction GetPatientMessagesInteractionByPatient(int patientId)
        {
            MessageInteraction interaction;
            return Database.Current.MessageInteractions.TryGetValue(patientId, out interaction) ? interaction : new MessageInteraction();
        }

        /// <summary>
        /// The clear becomes the interaction's delivery state time and its messages wait to be delivered again.
        /// </summary>
        public void UpdateDueToDeviceClearedPatientMessages(int patientId, DateTime deviceClearDate, string serialNumber, int companyId)
        {
            Tables tables = Database.Current;
            MessageInteraction interaction = tables.MessageInteractions[patientId];
            tables.MessageInteractions[patientId] = new MessageInteraction { InteractionID = interaction.InteractionID, DeliveryStateTime = deviceClearDate, DeliveryPending = true };
        }
    }
}
