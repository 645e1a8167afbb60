using System.ComponentModel.Composition;
using System.Windows.Forms;

namespace HOMo
{
    /// <summary>
    /// The main window; IconChanger and Updater import it to reach its tray icon.
    /// </summary>
    [Export]
    internal partial class MainForm : Form
    {
        public MainForm()
        {
            InitializeComponent();
        }
    }
}
