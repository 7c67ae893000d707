/*
 * Buffer object handed to setting containers; holds one private integer field, sections.
 */
namespace _bririro_CSharpGenLib.IniReader_Component
{
    public class IniBuffer
    {
        int sections;
    }
}
