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
        static readonly string DueDaily = TestDatabase.Settings("1.00:00:00", TestDatabase.Today.AddDays(-2), "7.00:00:00");

        static string[] Messages(TestDatabase a_Database)
        {
            return a_Database.Printed().Split('\n').Where(p => p.StartsWith("message: ")).Select(p => p.Trim()).ToArray();
        }

        [Fact]
        public void DueEntryAsksForItsGaps_ThenSavesItsNextRunAndTheMessagesSent()
        {
            TestDatabase database = new TestDatabase(TestDatabase.Entry("Reservoir", "Site", true, DueDaily));
            database.Start();

            // SaveSettings writes lastscanned before the entries: wait for the moved-on scantime itself.
            string nextRun = TestDatabase.Today.AddDays(1).ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo);
            Func<XmlElement> settings = () => (XmlElement)database.Config("AutoGapFill").SelectSingleNode("AutoGapObject/AutoGapSettings");
            Assert.True(TestDatabase.WaitFor(() => database.Config("AutoGapStatistics").HasChildNodes && settings().GetAttribute("scantime") == nextRun));
            database.Host.Run(new StringReader(""));
            Assert.Equal(new[] { string.Format("message: Reservoir, 5550101, Level, {0}, {1}", TestDatabase.Day(-4), TestDatabase.Day(-3)) }, Messages(database));
            Assert.Equal(nextRun, settings().GetAttribute("scantime"));
            XmlElement sent = (XmlElement)database.Config("AutoGapStatistics").SelectSingleNode("AutoGapObject[@description='Reservoir']/Sent");
            Assert.Equal("1", sent.GetAttribute("messages"));
        }

        [Fact]
        public void EntryDueFirstRunsFirst()
        {
            TestDatabase database = new TestDatabase(TestDatabase.Entry("Reservoir", "Site", true, DueDaily)
                + TestDatabase.Entry("Lake", "Site", true, TestDatabase.Settings("1.00:00:00", TestDatabase.Today.AddDays(1), "7.00:00:00")));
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
            database.WriteConfig(TestDatabase.Entry("Lake", "Site", true, DueDaily));
            ((DataBaseLibrary.DataBase)database.Host.GetAppInfo().Database).Build();

            Assert.True(TestDatabase.WaitFor(() => Messages(database).Length > 0));
            database.Host.Run(new StringReader(""));
            Assert.Equal(new[] { string.Format("message: Lake, 5550102, Depth, {0}, ", TestDatabase.Day(-2)) }, Messages(database).Select(p => p.Substring(0, p.LastIndexOf(' ') + 1)));
        }
    }
}
