/*
 * Starts AutoGapPlugIn in StandInHost over a TestDatabase and checks what it leaves in the
 * AutoGapFill element of config.xml and which context menu items it offers. Each test drives the
 * host with Run and a script of commands such as rename, remove, build and click. It then reads
 * the saved file back through a new ConfigFile, and the printed output under the writer's lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using Xunit;

namespace DalleRex.GapFillUI.Tests
{
    /// <summary>
    /// AutoGapPlugIn started in the stand-in host as the host starts it.
    /// </summary>
    public class PlugInTests
    {
        [Fact]
        public void SettingsLoadedOnBuildAreSavedBackAsTheyWere()
        {
            // Network holds settings of its own; Level is written with parent attributes and no
            // settings child, so it follows Reservoir.
            string entries = TestDatabase.Entry("Network", "Root", true, TestDatabase.Settings("12:00:00", TestDatabase.Today.AddDays(1).AddHours(6), "10.00:00:00"))
                + TestDatabase.Entry("Level", "LoggingFunction", false, null, "Reservoir");
            // The entry of an object that the database no longer holds is dropped.
            TestDatabase database = new TestDatabase(entries + TestDatabase.Entry("Gone", "Site", false, null));
            database.Start().PlugIn.SaveSettings();
            database.Host.Run(new StringReader(""));

            XmlElement saved = database.Config("AutoGapFill");
            Assert.Equal("True", saved.GetAttribute("enabled"));
            Assert.NotEqual("", saved.GetAttribute("lastscanned"));
            // Only the child entries are compared, wrapped in a fresh AutoGapFill element, so the
            // attributes checked above stay out of it; the Gone entry must be missing.
            Assert.True(XNode.DeepEquals(XElement.Parse("<AutoGapFill>" + entries + "</AutoGapFill>"), new XElement("AutoGapFill", XElement.Parse(saved.OuterXml).Elements())));
        }

        [Fact]
        public void ContextMenuSkipsRootGroupsAndSitesThatCannotBeCalled_AndItsClickOpensTheWindow()
        {
            TestDatabase database = new TestDatabase(null);
            AutoGapPlugIn plugIn = database.Start().PlugIn;
            DataBase db = (DataBase)database.Host.GetAppInfo().Database;
            Func<string, ObjectType, int> items = (name, type) =>
            {
                PWObject pwObject = db.FindObject(name, type, null, false);
                // A null array from ContextMenuItems counts as no items.
                return (plugIn.ContextMenuItems(pwObject.LoggerFamily, pwObject) ?? new PlugIn.PWContextMenuItem[0]).Length;
            };

            Assert.Equal(0, items("Network", ObjectType.Root));
            Assert.Equal(0, items("Favourites", ObjectType.Group));
            // Pump has no phone number and Tower's LoggerB family isn't allowed, so neither gets
            // an item; Reservoir and its Level get one each.
            Assert.Equal(0, items("Pump", ObjectType.Site));
            Assert.Equal(0, items("Tower", ObjectType.Site));
            Assert.Equal(1, items("Reservoir", ObjectType.Site));
            Assert.Equal(1, items("Level", ObjectType.LoggingFunction));

            // Pump has no item to click, so the two lines counted below come from the main menu
            // item and Reservoir's item.
            database.Host.Run(new StringReader("menu click\ncontext Reservoir click\ncontext Pump click"));
            string output = database.Printed();
            Assert.Contains("menu: Gap Fill Settings > Auto Gap Fill Settings", output);
            Assert.Equal(2, output.Split('\n').Count(p => p.StartsWith("The plug-in's form can't open here")));
        }

        [Fact]
        public void RenamedAndRemovedObjectsAreFollowedInTheSavedSettings()
        {
            string settings = TestDatabase.Settings("1.00:00:00", TestDatabase.Today.AddDays(1), "7.00:00:00");
            string entries = TestDatabase.Entry("Reservoir", "Site", true, settings) + TestDatabase.Entry("Lake", "Site", true, null) + TestDatabase.Entry("North", "Subnet", true, settings);
            TestDatabase database = new TestDatabase(entries);
            database.Start().Run(new StringReader("rename Reservoir Basin\nremove Lake"));
            // Lake's entry is gone and Reservoir's now carries its new name, still ahead of North.
            Assert.Equal(new[] { "Basin", "North" }, database.Config("AutoGapFill").ChildNodes.Cast<XmlElement>().Select(p => p.GetAttribute("description")));

            // Removing a subnet drops the entries of the sites under it too, so building again loads cleanly.
            database.WriteConfig(entries);
            database.Start().Run(new StringReader("remove North\nbuild"));
            // Reservoir and Lake lie under North, so all three entries go and the file keeps an
            // empty AutoGapFill element.
            Assert.Empty(database.Config("AutoGapFill").ChildNodes);
        }
    }
}
