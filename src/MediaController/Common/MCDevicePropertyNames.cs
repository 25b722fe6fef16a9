/*
 * Lists the device property names. Members take values from 0 upward in declaration order, so
 * inserting one in the middle renumbers every member after it.
 */
namespace Encore.MediaController.Common
{
    /// <summary>
    /// Names of the properties a device reports about its state.
    /// </summary>
    public enum MCDevicePropertyNames
    {
        AutoBiLevelTrialCapable,
        CPAPCheckCapable,
        AutoTrialCapable,
        AutoTrialRxDaysIssued,
        AutoTrialRxDaysUsed,
        BiLevelTrialCapable,
        BiLevelTrialExpiration,
        CPAP,
        ContinuousTherapyHoursAchieved,
        DisableReason,
        DisplayDevice,
        DisplayMode,
        DisplaySystem,
        ExtendedDiagnosticsEnabled,
        FlexLevel,
        Humidifier,
        IsInCPAPCheckMode,
        IsInAutoTrialMode,
        MediaType,
        MinimumTherapyHoursAchieved,
        PrescriptionDeviceType,
        PressureReliefSetting,
        RampStartPressure,
        RampTimer,
        TherapyMode,
        TiSetting,
        TotalAutoTrialDays,
        TroubleOption,
        /// <summary>
        /// This last member breaks the alphabetical order. Adding new members at the end leaves the
        /// values of earlier members unchanged.
        /// </summary>
        GPAPCapable
    }
}
