using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using DalleRex.Host;
using Valmebex.Utilities;
using Xunit;

// Each StandInHost makes its main Form on the test's thread, and libgdiplus takes no text layout
// from two threads at once: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalleRex.GapFillUI.Tests
{
    /// <summary>
    /// A database file in a folder of its own, with hourly records around today: Reservoir's Level
    /// misses the day from Today-4d to Today-3d, Lake's Depth everything after Today-2d, Reservoir's
    /// Flow nothing. Pump has no phone number and Tower a logger family that isn't allowed.
    /// </summary>
    public class TestDatabase
    {
        public static readonly DateTime Today = DateTime.Today;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // What the host prints, through the synchronized writer that the host writes with.
        private readonly StringWriter m_Printed = new StringWriter();
        public readonly TextWriter Output;
        public StandInHost Host;

        public TestDatabase(string a_Entries)
        {
            Output = TextWriter.Synchronized(m_Printed);
            Directory.CreateDirectory(Folder);
            File.WriteAllText(DatabaseFile, string.Format(
@"<Database allowed='LoggerA'><Object name='Network' type='Root'><Object name='Server1' type='Server'><Object name='North' type='Subnet'>
<Object name='Reservoir' type='Site' phone='5550101' family='LoggerA'>
  <Object name='Level' type='LoggingFunction' interval='01:00:00'><Records from='{0}' to='{1}'/><Records from='{2}' to='{3}'/></Object>
  <Object name='Flow' type='LoggingFunction' interval='01:00:00'><Records from='{0}' to='{3}'/></Object></Object>
<Object name='Lake' type='Site' phone='5550102' family='LoggerA'>
  <Object name='Depth' type='LoggingFunction' interval='01:00:00'><Records from='{0}' to='{4}'/></Object></Object>
<Object name='Pump' type='Site' family='LoggerA'><Object name='Pressure' type='LoggingFunction' interval='01:00:00'/></Object>
<Object name='Tower' type='Site' phone='5550103' family='LoggerB'><Object name='Height' type='LoggingFunction' interval='01:00:00'/></Object>
</Object></Object><Object name='Favourites' type='Group'/></Object></Database>",
                Day(-8), Day(-4), Day(-3), Day(1), Day(-2)));
            if (a_Entries != null)
                WriteConfig(a_Entries);
        }

        public string DatabaseFile
        {
            get { return Path.Combine(Folder, "database.xml"); }
        }

        public static string Day(int a_Days)
        {
            return Today.AddDays(a_Days).ToString("s", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An entry as SaveSettings writes it; a_Settings null for one that follows its parent.
        /// </summary>
        public static string Entry(string a_Name, string a_Type, bool a_Enabled, string a_Settings, string a_Parent = null)
        {
            return string.Format("<AutoGapObject description='{0}' type='{1}' enabled='{2}'{3}{4}", a_Name, a_Type, a_Enabled,
                a_Parent == null ? "" : " parent='" + a_Parent + "' parenttype='Site'", a_Settings == null ? " />" : ">" + a_Settings + "</AutoGapObject>");
        }

        public static string Settings(string a_Frequency, DateTime a_Time, string a_Scope)
        {
            return string.Format("<AutoGapSettings scanfrequency='{0}' scantime='{1}' scanscope='{2}' />", a_Frequency, a_Time.ToString(DateTimeFormatInfo.InvariantInfo), a_Scope);
        }

        public void WriteConfig(string a_Entries)
        {
            File.WriteAllText(Path.Combine(Folder, "config.xml"), "<Config><AutoGapFill enabled='True'>" + a_Entries + "</AutoGapFill></Config>");
        }

        public XmlElement Config(string a_Element)
        {
            return new ConfigFile(Folder).GetXMLElement(a_Element);
        }

        /// <summary>
        /// What the host has printed so far, read under the lock that its writes take.
        /// </summary>
        public string Printed()
        {
            lock (Output)
            {
                return m_Printed.ToString();
            }
        }

        public StandInHost Start()
        {
            Host = new StandInHost(DatabaseFile, Output);
            return Host;
        }

        public static bool WaitFor(Func<bool> a_Condition)
        {
            return SpinWait.SpinUntil(a_Condition, TimeSpan.FromSeconds(10));
        }
    }
}
