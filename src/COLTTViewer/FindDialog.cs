/*
 * Find dialog whose owner can move focus to the OK button after showing it.
 */
using System.Windows.Forms;

namespace COLTTViewer
{
    public partial class FindDialog : Form
    {
        public FindDialog()
        {
            InitializeComponent();
        }

        public void SetFocusToOKBtn()
        {
            OKBtn.Focus();
        }

    }
}
