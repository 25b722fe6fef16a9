namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// Kinds of device prescriptions.
    /// </summary>
    public enum PrescriptionTypes
    {
        CPAP,
        APAP,
        APAPTrial
    }
}
