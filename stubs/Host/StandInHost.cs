// Stand-in for the host application: it loads a database file, starts the Auto Gap Fill plug-in on it
// as the host does, answers the plug-in's commands as the host's data manager would, printing each
// command and its answer, and reads typed commands that start the plug-in's jobs.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using DalleRex.CommonData;
using DalleRex.DataBaseLibrary;
using DalleRex.GapFillUI;
using DalleRex.Messages;
using DalleRex.PlugIn;

namespace DalleRex.Host
{
    public class StandInHost : IHostBI
    {
        private DataBase m_Database;
        private AppInfo m_AppInfo;
        private string[] m_AllowedLoggerFamilies;
        private Form m_MainForm;
        private TextWriter m_Output;
        private AutoGapPlugIn m_PlugIn;
        private bool m_Connected = true;

        /// <summary>
        /// Loads the database file, whose root element names the allowed logger families
        /// (allowed="A;B"), starts the plug-in and builds the database.
        /// </summary>
        public StandInHost(string a_DatabaseFile, TextWriter a_Output)
        {
            m_Output = TextWriter.Synchronized(a_Output);
            m_Database = new DataBase(a_DatabaseFile);
            m_AppInfo = new AppInfo { Database = m_Database };
            XmlDocument document = new XmlDocument();
            document.Load(a_DatabaseFile);
            m_AllowedLoggerFamilies = document.DocumentElement.GetAttribute("allowed").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            m_MainForm = new Form();

            m_PlugIn = new AutoGapPlugIn();
            m_PlugIn.Host = this;
            m_PlugIn.Init();
            m_Database.Build();
        }

        public AutoGapPlugIn PlugIn
        {
            get { return m_PlugIn; }
        }

        #region IHostBI

        public AppInfo GetAppInfo()
        {
            return m_AppInfo;
        }

        public Form MainForm
        {
            get { return m_MainForm; }
        }

        public void CreatePlugInForm(IPlugBI a_PlugIn, int a_PlugInFormID, object a_Data, PlugInFormFlags a_Flags)
        {
            try
            {
                ((Form)a_PlugIn.CreateForm(a_PlugInFormID, a_Data)).ShowDialog(m_MainForm);
            }
            catch (Exception e)
            {
                m_Output.WriteLine("The plug-in's form can't open here: " + e.GetBaseException().Message);
            }
        }

        public void ExecuteReturn(PlugCmd a_Cmd, out ArrayList a_Replies)
        {
            m_Output.WriteLine("plug-in asks: " + a_Cmd.Cmd);
            a_Replies = new ArrayList();
            switch (a_Cmd.Cmd)
            {
                case "gapfillallowed":
                    foreach (string family in m_AllowedLoggerFamilies)
                        a_Replies.Add(new PlugCmd(this, "", a_Cmd.Cmd, null) { ArgOut = family });
                    break;
                case "isconnected":
                    a_Replies.Add(new PlugCmd(this, "", a_Cmd.Cmd, null) { ArgOut = m_Connected });
                    break;
                case "fillgaps":
                    foreach (GapsEventArgs request in (ArrayList)a_Cmd.ArgIn)
                    {
                        foreach (Gap gap in request.Gaps)
                            m_Output.WriteLine("message: {0}, {1}, {2}, {3:s}, {4:s}", request.Site.Name, request.Site.PhoneNumber, gap.LoggingFunction.Name, gap.From, gap.To);
                        request.allMessagesSent = m_Connected && !string.IsNullOrEmpty(request.Site.PhoneNumber);
                    }
                    a_Replies.Add(new PlugCmd(this, "", a_Cmd.Cmd, null) { ArgOut = a_Cmd.ArgIn });
                    break;
            }
            m_Output.WriteLine("host answers: " + string.Join(", ", a_Replies.Cast<PlugCmd>().SelectMany(p => (p.ArgOut as ArrayList ?? new ArrayList { p.ArgOut }).Cast<object>()).Select(Describe)));
        }

        private static string Describe(object a_Answer)
        {
            GapsEventArgs request = a_Answer as GapsEventArgs;
            return request == null ? a_Answer.ToString() : request.Site.Name + " allMessagesSent=" + request.allMessagesSent;
        }

        #endregion IHostBI

        /// <summary>
        /// Carries out typed commands, one a line, until quit or the end of the input; then ends the
        /// plug-in.
        /// </summary>
        public void Run(TextReader a_Input)
        {
            string line;
            while ((line = a_Input.ReadLine()) != null && line.Trim() != "quit")
            {
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 0 && !RunCommand(words))
                    m_Output.WriteLine("Unknown command or object: " + line);
            }
            m_PlugIn.Term();
        }

        private bool RunCommand(string[] a_Words)
        {
            PWObject pwObject = a_Words.Length > 1 ? FindObject(a_Words[1]) : null;
            bool click = a_Words[a_Words.Length - 1] == "click";
            switch (a_Words[0] + " " + a_Words.Length)
            {
                case "menu 1":
                case "menu 2":
                    if (a_Words.Length == 2 && !click)
                        return false;
                    foreach (PWMenuItem item in m_PlugIn.MenuItems)
                        m_Output.WriteLine("menu: {0} > {1}", item.ParentMenu, item.Text);
                    if (click)
                        m_PlugIn.MenuItems[0].PerformClick();
                    return true;
                case "context 2":
                case "context 3":
                    if (pwObject == null || a_Words.Length == 3 && !click)
                        return false;
                    PWContextMenuItem[] items = m_PlugIn.ContextMenuItems(pwObject.LoggerFamily, pwObject);
                    m_Output.WriteLine("context menu: " + (items == null ? "(none)" : string.Join(", ", items.Select(p => p.Text))));
                    if (items != null && click)
                        m_PlugIn.Exec(new PlugCmd(this, "", "sentpwobject", pwObject));
                    return true;
                case "rename 3":
                    if (pwObject == null)
                        return false;
                    m_Database.Rename(pwObject, a_Words[2]);
                    return true;
                case "remove 2":
                    if (pwObject == null)
                        return false;
                    m_Database.Remove(pwObject);
                    return true;
                case "connect 2":
                    if (a_Words[1] != "on" && a_Words[1] != "off")
                        return false;
                    m_Connected = a_Words[1] == "on";
                    return true;
                case "build 1":
                    m_Database.Build();
                    return true;
                case "wait 2":
                    int seconds;
                    if (!int.TryParse(a_Words[1], out seconds))
                        return false;
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                    return true;
            }
            return false;
        }

        private PWObject FindObject(string a_Name)
        {
            return Enum.GetValues(typeof(ObjectType)).Cast<ObjectType>().Select(p => m_Database.FindObject(a_Name, p, null, false)).FirstOrDefault(p => p != null);
        }

        [STAThread]
        public static void Main(string[] args)
        {
            new StandInHost(args[0], Console.Out).Run(Console.In);
        }
    }
}
