using System.Windows;

namespace ctrllib
{
    /// <summary>
    /// The products the suite's windows belong to.
    /// </summary>
    public enum ProjectName
    {
        FlashBios
    }

    /// <summary>
    /// Host window of the suite's programs; the application it shows names the window.
    /// </summary>
    public class CustomChromeWindow : Window
    {
        private ProjectName m_applicationName;

        public ProjectName ApplicationName
        {
            get
            {
                return m_applicationName;
            }
            set
            {
                m_applicationName = value;
                Title = value.ToString();
            }
        }
    }
}
