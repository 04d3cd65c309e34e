using System.Threading;

namespace DalleRex.GapFill
{
    /// <summary>
    /// A scheduled gap fill of one entry, and the event set when it is done.
    /// </summary>
    public class GapFillCallback
    {
        AutoGapSettings m_Settings;
        ManualResetEvent m_DoneEvent;

        public GapFillCallback(AutoGapSettings a_Settings, ManualResetEvent a_DoneEvent)
        {
            m_Settings = a_Settings;
            m_DoneEvent = a_DoneEvent;
        }

        public AutoGapSettings Settings
        {
            get { return m_Settings; }
        }

        public ManualResetEvent DoneEvent
        {
            get { return m_DoneEvent; }
        }
    }
}
