using System.Windows;
using System.Windows.Controls;

namespace OrangeSkin
{
    /// <summary>
    /// ComboBoxDictionary.xaml 的互動邏輯
    /// </summary>
    public partial class ComboBoxDictionary : ResourceDictionary
    {
    }
}
