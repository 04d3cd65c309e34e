/*
 * Carries a list of gap-fill settings entries to handlers of AutoGapSettingsListEventHandler.
 */
using System;
using System.Collections.Generic;

namespace DalleRex.GapFill
{
    public delegate void AutoGapSettingsListEventHandler(object sender, AutoGapSettingsListEventArgs e);

    public class AutoGapSettingsListEventArgs : EventArgs
    {
        List<AutoGapSettings> m_Settings;

        public AutoGapSettingsListEventArgs(List<AutoGapSettings> a_Settings)
        {
            // Kept as given, not copied: handlers share the sender's list.
            m_Settings = a_Settings;
        }

        public List<AutoGapSettings> Settings
        {
            get { return m_Settings; }
        }
    }
}
