/*
 * Code-behind for the password dialog view; its constructor only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace AnalyzeUI.Engine.Views
{
    /// <summary>
    /// PasswordDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PasswordDialog : UserControl
    {
        public PasswordDialog()
        {
            InitializeComponent();
        }
    }
}
