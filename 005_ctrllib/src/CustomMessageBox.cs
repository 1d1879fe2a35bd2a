using System.Windows;

namespace ctrllib
{
    public enum CustomMessageBoxButton
    {
        OK,
        OKCancel,
        YesNo,
        Retry
    }

    public enum CustomMessageBoxResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No
    }

    /// <summary>
    /// Modal message box of the suite. Retry has a single button, whose answer is OK.
    /// </summary>
    public static class CustomMessageBox
    {
        public static CustomMessageBoxResult Show(string message)
        {
            return Show(string.Empty, message, CustomMessageBoxButton.OK);
        }

        public static CustomMessageBoxResult Show(string title, string message, CustomMessageBoxButton button)
        {
            MessageBoxButton shown = MessageBoxButton.OK;
            if (button == CustomMessageBoxButton.OKCancel)
            {
                shown = MessageBoxButton.OKCancel;
            }
            else if (button == CustomMessageBoxButton.YesNo)
            {
                shown = MessageBoxButton.YesNo;
            }

            switch (MessageBox.Show(message, title, shown))
            {
                case MessageBoxResult.OK:
                    return CustomMessageBoxResult.OK;
                case MessageBoxResult.Cancel:
                    return CustomMessageBoxResult.Cancel;
                case MessageBoxResult.Yes:
                    return CustomMessageBoxResult.Yes;
                case MessageBoxResult.No:
                    return CustomMessageBoxResult.No;
                default:
                    return CustomMessageBoxResult.None;
            }
        }
    }
}
