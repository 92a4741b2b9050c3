/*
 * Dialog that previews the lines to be pasted as a file and lets the user edit the file name;
 * callers read Result and FileName after it closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace OTLoV
{
    /// <summary>
    /// Interaction logic for PasteFileConfirmation.xaml
    /// </summary>
    public partial class PasteFileConfirmation : Window
    {
        public bool Result { get; private set; }

        public string FileName { get; private set; }

        public PasteFileConfirmation(string Name, string[] Source)
        {
            InitializeComponent();

            FileName = Name;
            FileName_TextBox.Text = Name;
            ContentsPreview_ListBox.ItemsSource = Source;

            Result = false;

            // The name box opens focused with all text selected, so typing replaces the suggested
            // name.
            FileName_TextBox.Focus();
            FileName_TextBox.SelectAll();
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            // FileName takes the edited text only on OK; on Cancel it keeps the name passed in,
            // and Result stays false.
            FileName = FileName_TextBox.Text;
            this.Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            this.Close();
        }
    }
}
