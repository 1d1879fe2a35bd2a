/*
 * Chooses the tree-node icon from a header string. A header containing "Computer" gets the
 * computer image, one containing ":\" (a drive root such as "C:\") gets the disk image, and
 * anything else gets the folder image. The shared Instance lets XAML use one converter without
 * creating it again, and the conversion works one way only.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Windows.Markup;
using System.Windows;

namespace picker
{
    [ValueConversion(typeof(string), typeof(Boolean))]
    public class HeaderToImageConverter : IValueConverter
    {
        public static HeaderToImageConverter Instance =
            new HeaderToImageConverter();
        #region IValueConverter Members
        public object Convert(object value, Type targetType,
          object parameter, CultureInfo culture)
        {
            // The order of the checks matters: a header containing both "Computer" and ":\" gets
            // the computer icon. For example, "D:\" falls to the disk branch and "Docs" falls to
            // the folder branch.
            if ((value as string).Contains("Computer")) {
                Uri computer = new Uri("pack://application:,,,/picker;component/Images/computer-icon.png", UriKind.Absolute);
                BitmapImage computerbmp = new BitmapImage(computer);
                return computerbmp;
            }
            else if ((value as string).Contains(":\\")) {
                Uri hdDisk = new Uri("pack://application:,,,/picker;component/Images/diskdrive.png", UriKind.Absolute);
                BitmapImage hdDiskbmp = new BitmapImage(hdDisk);
                return hdDiskbmp;
            }
            else  {
		        Uri folder = new Uri("pack://application:,,,/picker;component/Images/folder.png", UriKind.Absolute);
                BitmapImage folderbmp = new BitmapImage(folder);
                return folderbmp;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture){
            throw new NotSupportedException("Cannot convert back");
        }
        #endregion
    }
}
