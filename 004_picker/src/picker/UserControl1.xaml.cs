/*
 * Code-behind for a user control that only builds its XAML content when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace picker
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        public UserControl1()
        {
            InitializeComponent();
        }
    }
}
