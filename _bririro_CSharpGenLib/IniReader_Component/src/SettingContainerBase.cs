/*
 * Abstract base that keeps the IniBuffer given at construction for derived setting containers.
 */
namespace _bririro_CSharpGenLib.IniReader_Component
{
    public abstract class SettingContainerBase
    {
        public SettingContainerBase(IniBuffer iniBuffer)
        {
            iniContent = iniBuffer;
        }

        /// <summary>
        /// Protected, so only subclasses can read or replace the stored buffer.
        /// </summary>
        protected IniBuffer iniContent
        {
            get;
            set;
        }
    }
}
