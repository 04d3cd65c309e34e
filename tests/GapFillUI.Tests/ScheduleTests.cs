using System;
using System.IO;
using System.Linq;
using System.Xml;
using Xunit;

namespace DalleRex.GapFillUI.Tests
{
    /// <summary>
    /// The scheduled gap fill, started by the stand-in host.
    /// </summary>
    public class ScheduleTests
    {
        /// <summary>
        /// Daily settings whose starting time lies two days back, at the whole second that comes
        /// three to four seconds from now: the next run.
        /// </summary>
        static string DueDaily(out DateTime a_NextRun)
        {
            DateTime soon = DateTime.Now.AddSeconds(4);
            a_NextRun = soon.AddTicks(-(soon.Ticks % TimeSpan.TicksPerSecond));
            return TestDatabase.Settings("1.00:00:00", a_NextRun.AddDays(-2), "7.00:00:00");
        }

        static string[] Messages(TestDatabase a_Database)
        {
            return a_Database.Printed().Split('\n').Where(p => p.StartsWith("message: ")).Select(p => p.Trim()).ToArray();
        }

        [Fact]
        public void DueEntryAsksForItsGaps_ThenSavesItsNextRunAndTheMessagesSent()
        {
            DateTime due;
            TestDatabase database = new TestDatabase(TestDatabase.Entry("Reservoir", "Site", true, DueDaily(out due)));
            database.Start();

            // SaveSettings writes lastscanned before the entries: wait for the moved-on scantime itself.
            string nextRun = due.AddDays(1).ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo);
            Func<XmlElement> settings = () => (XmlElement)database.Config("AutoGapFill").SelectSingleNode("AutoGapObject/AutoGapSettings");
            Assert.True(TestDatabase.WaitFor(() => database.Config("AutoGapStatistics").HasChildNodes && settings().GetAttribute("scantime") == nextRun));
            database.Host.Run(new StringReader(""));
            Assert.Equal(new[] { string.Format("message: Reservoir, 5550101, Level, {0}, {1}", TestDatabase.Day(-4), TestDatabase.Day(-3)) }, Messages(database));
            // It ran once, at its time: not at once for a starting time periods back, nor again
            // for a timer fired early.
            Assert.Single(database.Printed().Split('\n'), p => p.StartsWith("plug-in asks: isconnected"));
            Assert.Equal(nextRun, settings().GetAttribute("scantime"));
            XmlElement sent = (XmlElement)database.Config("AutoGapStatistics").SelectSingleNode("AutoGapObject[@description='Reservoir']/Sent");
            Assert.Equal("1", sent.GetAttribute("messages"));
        }

        [Fact]
        public void EntryDueFirstRunsFirst()
        {
            DateTime due;
            TestDatabase database = new TestDatabase(TestDatabase.Entry("Reservoir", "Site", true, DueDaily(out due))
                + TestDatabase.Entry("Lake", "Site", true, TestDatabase.Settings("1.00:00:00", due.AddHours(1), "7.00:00:00")));
            database.Start();

            Assert.True(TestDatabase.WaitFor(() => Messages(database).Length > 0));
            database.Host.Run(new StringReader(""));
            Assert.All(Messages(database), p => Assert.StartsWith("message: Reservoir", p));
        }

        [Fact]
        public void EntriesFoundWhenTheDatabaseIsBuiltAgainAreScheduled()
        {
            TestDatabase database = new TestDatabase(null);
            database.Start();
            DateTime due;
            database.WriteConfig(TestDatabase.Entry("Lake", "Site", true, DueDaily(out due)));
            ((DataBaseLibrary.DataBase)database.Host.GetAppInfo().Database).Build();

            Assert.True(TestDatabase.WaitFor(() => Messages(database).Length > 0));
            database.Host.Run(new StringReader(""));
            Assert.Equal(new[] { string.Format("message: Lake, 5550102, Depth, {0}, ", TestDatabase.Day(-2)) }, Messages(database).Select(p => p.Substring(0, p.LastIndexOf(' ') + 1)));
        }
    }
}
