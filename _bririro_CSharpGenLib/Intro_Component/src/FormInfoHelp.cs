using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace _bririro_CSharpGenLib.Intro_Component
{
    /// <summary>
    /// A plain window with the program's help text: the embedded resource of the program whose
    /// name ends in "Help.txt".
    /// </summary>
    public class FormInfoHelp : Form
    {
        public FormInfoHelp()
        {
            Assembly program = TortavikMainForm.ProgramAssembly;
            string resource = program.GetManifestResourceNames().FirstOrDefault(c => c.EndsWith("Help.txt"));
            string help = "No help is available.";
            if (resource != null)
            {
                using (StreamReader reader = new StreamReader(program.GetManifestResourceStream(resource)))
                {
                    help = reader.ReadToEnd();
                }
            }
            Text = "Info / Help - " + program.GetName().Name;
            ClientSize = new System.Drawing.Size(640, 480);
            Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = help });
        }
    }
}
