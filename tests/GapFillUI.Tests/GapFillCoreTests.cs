/*
 * Tests GapFillCore directly on a DataBase read from a fresh TestDatabase file, with LoggerA as
 * the one logger family. One test runs FillGapsRequest over two sites through a SendGapRequest
 * handler and checks the gap requests and the per-day counts of sent messages. The other fills
 * entries from their ancestors with GetParentSettings. xUnit makes a new instance, folder and core
 * for each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.GapFill;
using DalleRex.Messages;
using Xunit;

namespace DalleRex.GapFillUI.Tests
{
    public class GapFillCoreTests
    {
        readonly TestDatabase m_Database = new TestDatabase(null);
        readonly DataBase m_DataBase;
        readonly GapFillCore m_Core;

        public GapFillCoreTests()
        {
            m_DataBase = new DataBase(m_Database.DatabaseFile);
            m_Core = new GapFillCore(m_DataBase);
            m_Core.UpdateLoggerList(new[] { "LoggerA" });
        }

        PWObject Find(string a_Name, ObjectType a_Type)
        {
            return m_DataBase.FindObject(a_Name, a_Type, null, false);
        }

        [Fact]
        public void FillFindsEachMissingStretch_AndCountsOnlyTheMessagesSent()
        {
            List<GapsEventArgs> requests = new List<GapsEventArgs>();
            // The handler's return value tells the core whether the message went out. It is true
            // only for Reservoir, so Lake's request is made but not counted as sent.
            m_Core.SendGapRequest += (sender, args) => { requests.Add(args); return args.Site.Name == "Reservoir"; };
            PWObject reservoir = Find("Reservoir", ObjectType.Site);
            PWObject lake = Find("Lake", ObjectType.Site);

            // Two gaps in all: Level has records up to Today-4 and again from Today-3, and Depth
            // has none after Today-2. Flow covers Today-8 to Today+1 with nothing missing.
            Assert.Equal(2, m_Core.FillGapsRequest(new List<AutoGapSettings> { new AutoGapSettings { PwSettingsObject = reservoir }, new AutoGapSettings { PwSettingsObject = lake } }));

            Gap gap = requests.Single(p => p.Site == reservoir).Gaps.Single();
            Assert.Equal("Level", gap.LoggingFunction.Name);
            Assert.Equal(TestDatabase.Today.AddDays(-4), gap.From);
            Assert.Equal(TestDatabase.Today.AddDays(-3), gap.To);
            Assert.Equal(TestDatabase.Today.AddDays(-2), requests.Single(p => p.Site == lake).Gaps.Single().From);
            // Reservoir's one sent message is counted under today's date; Lake's send returned
            // false, so it has no day at all.
            Assert.Equal(new Dictionary<DateTime, int> { { TestDatabase.Today, 1 } }, m_Core.AssignConfigData(reservoir).GapStatistics);
            Assert.Empty(m_Core.AssignConfigData(lake).GapStatistics);
        }

        [Fact]
        public void ParentSettingsComeFromTheNearestAncestorEntryWithItsOwn()
        {
            AutoGapSettings root = new AutoGapSettings(TimeSpan.FromHours(12), TestDatabase.Today.AddHours(6), TimeSpan.FromDays(10), Find("Network", ObjectType.Root), false);
            AutoGapSettings site = new AutoGapSettings(TimeSpan.FromDays(2), TestDatabase.Today, TimeSpan.FromDays(3), Find("Reservoir", ObjectType.Site), false);
            AutoGapSettings level = new AutoGapSettings(TimeSpan.Zero, DateTime.MinValue, TimeSpan.Zero, Find("Level", ObjectType.LoggingFunction), true);
            AutoGapSettings depth = new AutoGapSettings(TimeSpan.Zero, DateTime.MinValue, TimeSpan.Zero, Find("Depth", ObjectType.LoggingFunction), true);
            m_Core.SettingsList.AddRange(new[] { root, site, level, depth });

            Assert.True(m_Core.GetParentSettings(site));
            Assert.Equal(TimeSpan.FromDays(2), site.Frequency);
            // Level lies under Reservoir, which has its own entry, so it takes the site's. Depth
            // lies under Lake, which has none, so the search goes past North and Server1 up to
            // Network.
            Assert.True(m_Core.GetParentSettings(level));
            Assert.True(level.EqualsBaseSettings(site));
            Assert.True(m_Core.GetParentSettings(depth));
            Assert.True(depth.EqualsBaseSettings(root));

            // Without Network's entry no ancestor of Depth has settings of its own, so a new entry
            // for it gets false.
            m_Core.SettingsList.Remove(root);
            Assert.False(m_Core.GetParentSettings(new AutoGapSettings(TimeSpan.Zero, DateTime.MinValue, TimeSpan.Zero, depth.PwSettingsObject, true)));
        }
    }
}
