using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace _bririro_CSharpGenLib.Intro_Component
{
    /// <summary>
    /// The base of the main window of every Tortavik program.
    /// </summary>
    public class TortavikMainForm : Form
    {
        public TortavikMainForm()
        {
        }

        /// <summary>The program: the assembly of the open main window, else the entry assembly.</summary>
        internal static Assembly ProgramAssembly
        {
            get
            {
                TortavikMainForm main = Application.OpenForms.OfType<TortavikMainForm>().FirstOrDefault();
                return main != null ? main.GetType().Assembly : Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            }
        }
    }
}
