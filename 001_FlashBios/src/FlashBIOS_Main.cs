/*
 * Declares the message categories passed to localized-string lookups, and a one-method interface
 * that takes a list of argument strings and reports success as a bool.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using XmlFun = System.Windows.Markup.XmlLanguage;
using ResFun = System.Windows.Markup.XmlAttributeProperties;
using FlashBios;
using FlashBios.PageFunctions;
using fblib;
using System.Windows.Threading;
using Microsoft.Shell;
using System.Security.Cryptography;
using ctrllib;

namespace FlashBios
{
    public enum MessageType
    {
        Notifications,
        Errors,
        Miscellany
    }
}

namespace Microsoft.Shell
{
    public interface ISingleInstanceApp
    {
        bool SignalExternalCommandLineArgs(System.Collections.Generic.IList<string> args);
    }
}
