using Encore.MediaController.Common;

namespace Encore.DataContainers.Prescription
{
    /// <summary>
    /// The encoded bytes of one setting type, ready for a device packet.
    /// </summary>
    public class Setting
    {
        public MediaControllerSettingType Type { get; set; }
        public byte[] Value { get; set; }
    }
}
