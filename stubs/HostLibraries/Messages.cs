// Stand-in for the host application's DalleRex.Messages library: the gap request of one site, with
// only the members that are called.
using System;
using System.Collections.Generic;
using DalleRex.CommonData;

namespace DalleRex.Messages
{
    /// <summary>
    /// One missing stretch of a logging function's records.
    /// </summary>
    public class Gap
    {
        public Gap(PWObject a_LoggingFunction, DateTime a_From, DateTime a_To)
        {
            LoggingFunction = a_LoggingFunction;
            From = a_From;
            To = a_To;
        }

        public PWObject LoggingFunction { get; private set; }

        public DateTime From { get; private set; }

        public DateTime To { get; private set; }
    }

    /// <summary>
    /// Asks a site to send its missing data again: one message a gap. The host sets allMessagesSent
    /// when every message went out.
    /// </summary>
    public class GapsEventArgs : EventArgs
    {
        public bool allMessagesSent;

        public GapsEventArgs(PWObject a_Site)
        {
            Site = a_Site;
            Gaps = new List<Gap>();
        }

        public PWObject Site { get; private set; }

        public List<Gap> Gaps { get; private set; }
    }
}
