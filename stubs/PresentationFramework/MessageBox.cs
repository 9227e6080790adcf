// Stand-in für WPFs PresentationFramework, das unter Mono fehlt: nur
// MessageBox.Show(string), das den Text auf die Konsole schreibt. Nur für die Tests.
using System;

namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.WriteLine(messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
