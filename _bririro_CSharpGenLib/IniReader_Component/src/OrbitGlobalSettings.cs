/*
 * Setting container exposing two public fields typed by its own empty nested classes, PnRecFields
 * and PcbRecFields.
 */
namespace _bririro_CSharpGenLib.IniReader_Component
{
    public class OrbitGlobalSettings: SettingContainerBase
    {
        public PnRecFields BaseFirmwareMappings;
        public PcbRecFields UpdateFirmware;

        /// <summary>
        /// Only forwards the buffer to the base constructor.
        /// </summary>
        public OrbitGlobalSettings(IniBuffer iniBuffer)
            : base(iniBuffer)
        {
        }

        public class PnRecFields
        {
        }

        public class PcbRecFields
        {
        }
    }
}
