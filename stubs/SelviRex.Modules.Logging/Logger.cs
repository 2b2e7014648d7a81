// Stand-in for the maker's Logging module (SelviRex.Modules.Logging): only what this library calls.
using System;

namespace SelviRex.Modules.Logging
{
    public class Logger
    {
        /// <summary>
        /// Writes one line for the exception to standard error: time, level, exception type and message.
        /// </summary>
        public void Error(Exception E)
        {
            Console.Error.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} ERROR {E.GetType().FullName}: {E.Message}");
        }
    }
}
