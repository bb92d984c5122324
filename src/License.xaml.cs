using System.Windows;

namespace MDFPatchPrint
{
    /// <summary>
    /// The licence agreement shown at first start: Agree closes it with DialogResult true,
    /// Disagree (the cancel button) with false.
    /// </summary>
    public partial class License : Window
    {
        public License()
        {
            InitializeComponent();
        }

        private void btnAgree_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
