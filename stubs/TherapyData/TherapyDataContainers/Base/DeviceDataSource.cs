// Stand-in for the therapy data library: the sources of session data.
namespace Zentevik.Obtedex.TherapyDataContainers.Base
{
    /// <summary>Therapy mode or source that recorded a session.</summary>
    public enum DeviceDataSource
    {
        Auto,
        BiLevel,
        CPAP,
        Therapy,
        Therapy_FG,
        Therapy_FG_CO2,
        Auto_X200,
        CPAP_X200,
        BiLevel_X200,
        EncoreAuto,
        EncoreAuto_X200,
        Manual_BiLevel_Ramp,
        Manual_BiLevel_No_Ramp
    }
}
