/*
 * Builds the settings window's view model over a core that allows LoggerA and holds one selected
 * entry, for Lake. It then checks the automatic tab's tree and checks, the panels shown for a
 * selected node, and the manual tab, whose Gap Fill command hands the checked leaves to
 * SendForGapFilling. Start-up work fills the trees off the test's thread, so the constructor waits
 * for GapFillTreeHasItems first. m_North is the North subnet node reached through Server1.
 */
using System.Collections.Generic;
using System.Linq;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.GapFill;
using DalleRex.GapFillUI.ViewModel;
using Xunit;

namespace DalleRex.GapFillUI.Tests
{
    /// <summary>
    /// The settings window's view models, made with the core and the plug-in as GapFillUIForm
    /// makes them, for the window opened from Reservoir's context menu.
    /// </summary>
    public class ViewModelTests
    {
        readonly TestDatabase m_Database = new TestDatabase(null);
        readonly GapFillCore m_Core;
        readonly GapFillMainWindowViewModel m_Window;
        readonly RootViewModel m_North;

        public ViewModelTests()
        {
            // The database comes from a started host, so the window gets the host's own plug-in.
            DataBase db = (DataBase)m_Database.Start().GetAppInfo().Database;
            m_Core = new GapFillCore(db);
            m_Core.UpdateLoggerList(new[] { "LoggerA" });
            m_Core.SettingsList.Add(new AutoGapSettings { PwSettingsObject = db.FindObject("Lake", ObjectType.Site, null, false), Selected = true });
            m_Window = new GapFillMainWindowViewModel(m_Core, db.FindObject("Reservoir", ObjectType.Site, null, false), m_Database.Host.PlugIn);
            // GapFillTreeHasItems is the last thing the window's start-up work sets, after the
            // settings and report panels of the selected root are filled.
            Assert.True(TestDatabase.WaitFor(() => m_Window.GapFillTreeHasItems));
            m_North = Child(Child(m_Window.AutoGapFillTree.DatabaseRoot[0], "Server1"), "North");
        }

        static RootViewModel Child(DatabaseItemViewModel a_Node, string a_Name)
        {
            // The node is cast to RootViewModel both before and after the search. Single throws
            // when no child, or more than one, has that name.
            return (RootViewModel)((RootViewModel)a_Node).Children.Single(p => p.SiteName == a_Name);
        }

        [Fact]
        public void TreeHoldsTheCallableSitesWithTheirChecksAndTheSavedSelection()
        {
            // Pump and Tower are left out: one has no phone number, the other a family that isn't
            // allowed.
            Assert.Equal(new[] { "Reservoir", "Lake" }, m_North.Children.Select(p => p.SiteName));
            // Reservoir has no saved entry, yet both its logging functions come up checked, while
            // Lake is checked from its saved entry.
            Assert.Equal(new bool?[] { true, true }, Child(m_North, "Reservoir").Children.Select(p => p.IsChecked));
            Assert.True(Child(m_North, "Lake").IsChecked);

            Child(m_North, "Lake").IsChecked = false;
            // With Reservoir still checked and Lake not, North becomes indeterminate (null), and
            // the root above it follows.
            Assert.Null(m_North.IsChecked);
            Assert.Null(m_Window.AutoGapFillTree.DatabaseRoot[0].IsChecked);
        }

        [Fact]
        public void SelectingANodeShowsItsSettingsAndReport()
        {
            RootViewModel lake = Child(m_North, "Lake");
            // The node's own settings are changed before it is selected. The main panel then shows
            // the same 20 days and is no longer the default settings.
            lake.GapSettings.Scope = System.TimeSpan.FromDays(20);
            lake.IsSelected = true;

            Assert.Equal(System.TimeSpan.FromDays(20), m_Window.MainSettings.Scope);
            Assert.False(m_Window.MainSettings.isDefaultSettings);
            GapFillStatisticsItemViewModel report = m_Window.GapReportViewModel.ReportStatistics.Single();
            Assert.Equal("Lake", report.Name);
            // Nothing has been filled yet, so Lake's report line shows no messages sent.
            Assert.Equal(0, report.MessagesSent);
        }

        [Fact]
        public void ManualTabTakesTheCheckedBranches_AndFillsTheLeavesCheckedThere()
        {
            // The Gap Fill button works before the tab is shown: its tree holds unchecked copies.
            Assert.Empty(m_Window.GapFillTree.SelectedItems);
            // Lake is unchecked before the tab is shown, so the manual tree takes only Reservoir's
            // branch.
            Child(m_North, "Lake").IsChecked = false;
            m_Window.GapFillVisible = true;
            Assert.True(m_Window.GapFillTreeHasItems);
            Assert.True(m_Window.MainSettings.ManualTemplate);
            RootViewModel north = Child(Child(m_Window.GapFillTree.DatabaseRoot[0], "Server1"), "North");
            Assert.Equal(new[] { "Reservoir" }, north.Children.Select(p => p.SiteName));

            List<AutoGapSettings> sent = null;
            int gaps = -1;
            // The handler runs the settings it gets through the core itself. gaps starts at -1, so
            // the wait below ends only once the handler has run.
            m_Window.SendForGapFilling += (sender, e) => { sent = e.Settings; gaps = m_Core.FillGapsRequest(e.Settings); };
            // Checking Reservoir's node in the manual tree checks Level and Flow, and both are
            // sent in tree order, each marked Selected.
            north.Children[0].IsChecked = true;
            m_Window.FillGaps.Execute(null);

            Assert.True(TestDatabase.WaitFor(() => gaps >= 0));
            Assert.Equal(new[] { "Level", "Flow" }, sent.Select(p => p.PwSettingsObject.Name));
            Assert.All(sent, p => Assert.True(p.Selected));
            // One gap: Level misses Today-4 to Today-3, while Flow misses nothing.
            Assert.Equal(1, gaps);
        }
    }
}
