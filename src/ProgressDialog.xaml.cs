using System.ComponentModel;
using System.Windows;

namespace MDFPatchPrint
{
    /// <summary>
    /// Shown while a job runs; it closes only after its owner sets canClose.
    /// </summary>
    public partial class ProgressDialog : Window
    {
        public bool canClose = false;

        public ProgressDialog()
        {
            InitializeComponent();
        }

        public string Description
        {
            get { return txtDescription.Text; }
            set { txtDescription.Text = value; }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = !canClose;
        }
    }
}
