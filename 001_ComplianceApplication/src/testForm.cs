/*
 * Form whose constructor only builds its designer layout: one group box.
 */
using System.Windows.Forms;

namespace ComplianceApplication
{
    public partial class testForm : Form
    {
        public testForm()
        {
            InitializeComponent();
        }
    }
}
