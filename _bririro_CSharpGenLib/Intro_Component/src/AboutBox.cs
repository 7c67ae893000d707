/*
 * A fixed-size dialog showing the program assembly's name and version, followed by the caller-set
 * AdditionalInformation, with an OK button docked at the bottom.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace _bririro_CSharpGenLib.Intro_Component
{
    /// <summary>
    /// Shows the program's name and version, and the AdditionalInformation the program sets.
    /// </summary>
    public class AboutBox : Form
    {
        private readonly Label _information = new Label { Dock = DockStyle.Fill, Padding = new Padding(10) };

        public string AdditionalInformation { get; set; }

        public AboutBox()
        {
            // Name and version come from the assembly TortavikMainForm.ProgramAssembly returns.
            AssemblyName program = TortavikMainForm.ProgramAssembly.GetName();
            Text = "About " + program.Name;
            ClientSize = new Size(360, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = false;
            MinimizeBox = false;
            Button ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            AcceptButton = ok;
            Controls.Add(_information);
            Controls.Add(ok);
            // Built on Load rather than in the constructor, so AdditionalInformation set after
            // construction but before showing is included.
            Load += (s, e) => _information.Text = program.Name + "\r\nVersion " + program.Version + "\r\n\r\n" + AdditionalInformation;
        }
    }
}
