using System;
using System.Collections.Generic;

namespace MireNexWindowsServiceTester_Process
{
    /// <summary>
    /// Logger class for watchdog log file
    /// </summary>
    public class Logger
    {
        private List<string> log;

        /// <summary>
        /// Initializes a new instance of the <see cref="Logger"/> class.
        /// </summary>
        public Logger() 
        {
            log = new List<string>();
        }

        /// <summary>
        /// Return entire log.
        /// </summary>
        public List<string> Log { get { return log; } }

        /// <summary>
        /// Adds the specified string item on a single log line with a day and time.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(string item)
        {
            // Date and time come from one read of DateTime.Now, so across midnight they agree.
            DateTime now = DateTime.Now;
            log.Add("[" + now.ToShortDateString() + " " + now.ToLongTimeString() + "] " + item);
        }
    }
}
