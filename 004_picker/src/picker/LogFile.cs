/*
 * Writes each log message, with a fixed prefix, to the debug output.
 */
namespace picker
{
    public class LogFile
    {
        public void wrLog(string log, bool bShowMsg = true)
        {
            string s = "picker.dll - ";
            s += log;
            System.Diagnostics.Debug.WriteLine(s);
        }
    }
}
