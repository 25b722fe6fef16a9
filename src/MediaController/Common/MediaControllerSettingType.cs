namespace Encore.MediaController.Common
{
    /// <summary>
    /// Kinds of settings sent to a device; the first two are the groups of a prescription.
    /// </summary>
    public enum MediaControllerSettingType
    {
        mc_PrescriptionSettings,
        mc_PatientSelectableComfortSettings,
        mc_AHIReset
    }
}
