// Stand-in for the tester framework's popup (ErrorHandler.Message): the text goes to the log.
using LogManagement;

namespace ErrorHandler
{
    public static class Message
    {
        public static void ErrorMessage(string message, string caption, bool flag)
        {
            LogHelper.WriteError(caption + " : " + message);
        }
    }
}
