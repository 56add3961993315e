/*
 * Forwards startup progress, status text and abort requests to callbacks held in delegate fields,
 * passing strings to them as BSTR pointers. Each call locks the instance so reports arrive one at
 * a time, and a call whose delegate is null does nothing. AppHost reports progress values 0 and 9
 * and its status messages through this class.
 */
using Calabash.Common;
using System.Runtime.InteropServices;

namespace Calabash.App.Common
{
    public class StartupController : IStartupController
    {
        delegate bool process_handler(int msg);
        delegate bool message_handler(nint msg);
        delegate bool abort_handler(System.IntPtr error_msg, System.IntPtr title);

        private readonly message_handler message;
        private readonly process_handler process;
        private readonly abort_handler abort;



        void IStartupController.Abort(string error_msg, string title)
        {
            lock (this)
            {
                //这里由外部终止程序
                if (abort != null)
                {

                    // Each string is allocated as a new BSTR with Marshal.StringToBSTR, and the
                    // callback receives its pointer.
                    abort.Invoke(Marshal.StringToBSTR(error_msg), Marshal.StringToBSTR(title));
                }
            }
        }

        void IStartupController.Message(string msg)
        {
            lock (this)
            {
                if (message != null)
                {
                    this.message.Invoke(Marshal.StringToBSTR(msg));
                }
            }
        }

        void IStartupController.Process(int value)
        {
            lock (this)
            {
                if (this.process != null)
                {
                    this.process.Invoke(value);
                }
            }
        }
    }
}
