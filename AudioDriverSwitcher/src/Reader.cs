/*
 * Gives Console.ReadLine a timeout. A background thread reads one line each time ReadLine signals
 * getInput, then passes it back through the static input field and gotInput. After a timeout, the
 * thread stays blocked reading. The line it gets later is stored and gotInput is set, so the next
 * ReadLine returns that late line at once.
 */
using System;
using System.Threading;

namespace AudioDriverSwitcher
{
    public class Reader
    {
        private static Thread inputThread;
        private static AutoResetEvent getInput, gotInput;
        private static string input;

        static Reader()
        {
            getInput = new AutoResetEvent(false);
            gotInput = new AutoResetEvent(false);
            inputThread = new Thread(reader);
            inputThread.IsBackground = true;
            inputThread.Start();
        }

        private static void reader()
        {
            while (true)
            {
                getInput.WaitOne();
                input = Console.ReadLine();
                gotInput.Set();
            }
        }

        public static string ReadLine(int timeOutMillisecs = Timeout.Infinite)
        {
            getInput.Set();
            bool success = gotInput.WaitOne(timeOutMillisecs);
            if (success)
                return input;
            throw new TimeoutException("User did not provide input within the timelimit.");
        }
    }
}
