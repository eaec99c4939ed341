// Stand-in for the Silverlight / Windows Phone host's message box, used by the 001, 002 and 003
// runtimes to tell the user of errors: with no plug-in UI here, the text goes to standard error.
namespace System.Windows
{
    public static class MessageBox
    {
        public static void Show(string messageBoxText)
        {
            Console.Error.WriteLine("[MessageBox] " + messageBoxText);
        }
    }
}
