// Stand-in for the therapy data library: the names of device properties.
namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>Name of a device property.</summary>
    public enum DevicePropertyNames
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
        GPAPCapable
    }
}
