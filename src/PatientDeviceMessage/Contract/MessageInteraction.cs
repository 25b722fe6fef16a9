using System;

namespace Encore.PatientDeviceMessage.Contract
{
    /// <summary>
    /// The interaction that carries a patient's device messages and when they were last delivered.
    /// </summary>
    public class MessageInteraction
    {
        public int InteractionID { get; set; }
        public DateTime DeliveryStateTime { get; set; }
        public bool DeliveryPending { get; set; }
    }
}
