// Stand-in for the host application's DalleRex.PlugIn library: the contract between the host and its
// plug-ins, with only the members that are called.
using System;
using System.Collections;
using System.Windows.Forms;
using DalleRex.CommonData;

namespace DalleRex.PlugIn
{
    /// <summary>
    /// What the host gives a plug-in.
    /// </summary>
    public interface IHostBI
    {
        AppInfo GetAppInfo();

        /// <summary>
        /// The host's main window; plug-in forms are made on its thread.
        /// </summary>
        Form MainForm { get; }

        void CreatePlugInForm(IPlugBI a_PlugIn, int a_PlugInFormID, object a_Data, PlugInFormFlags a_Flags);

        /// <summary>
        /// Carries out a command and gives one reply (a PlugCmd with ArgOut) from each part of the
        /// host that answered it.
        /// </summary>
        void ExecuteReturn(PlugCmd a_Cmd, out ArrayList a_Replies);
    }

    /// <summary>
    /// What a plug-in gives the host.
    /// </summary>
    public interface IPlugBI
    {
        bool Enabled { get; set; }
        string PlugID { get; }
        string Name { get; }
        string Version { get; }
        IHostBI Host { get; set; }
        void Init();
        void Term();
        bool Support(string Action);
        bool Exec(PlugCmd Cmd);
        void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
        IPlugInForm CreateForm(int iPlugInFormID, object objData);
        PWTabPage[] PropertyPages { get; }
        PWStatusBarPanel[] StatusBarPanels { get; }
        PWToolBar[] ToolBars { get; }
        PWMenuItem[] MenuItems { get; }
        PWContextMenuItem[] ContextMenuItems(string a_strLoggerFamily, PWObject objPWObject);
    }

    /// <summary>
    /// A form that a plug-in makes for the host to show.
    /// </summary>
    public interface IPlugInForm
    {
        IPlugBI SourcePlugIn { get; }
        bool CloseAfterCreate { get; }
        PWStatusBarPanel[] StatusBarPanels { get; }
        PWToolBar[] ToolBars { get; }
        PWTabPage[] PropertyPages { get; }
        void ApplyProperties(object sender, PlugInPropertiesEventArgs e);
    }

    public class AppInfo
    {
        public object Database { get; set; }
    }

    public enum PlugInFormFlags
    {
        None
    }

    /// <summary>
    /// A command between the host and a plug-in; the one that answers it sets ArgOut.
    /// </summary>
    public class PlugCmd
    {
        /// <summary>
        /// Sender and target are not kept: this host answers every command itself.
        /// </summary>
        public PlugCmd(object a_Sender, string a_Target, string a_Cmd, object a_ArgIn)
        {
            Cmd = a_Cmd;
            ArgIn = a_ArgIn;
        }

        public string Cmd { get; private set; }
        public object ArgIn { get; private set; }
        public object ArgOut { get; set; }
    }

    /// <summary>
    /// An item that the host puts under the menu named ParentMenu, for the plug-in that made it.
    /// </summary>
    public class PWMenuItem
    {
        public event EventHandler Click;

        public PWMenuItem(string a_Text, string a_ParentMenu, IPlugBI a_PlugIn)
        {
            Text = a_Text;
            ParentMenu = a_ParentMenu;
        }

        public string Text { get; private set; }
        public string ParentMenu { get; private set; }

        public void PerformClick()
        {
            if (Click != null)
                Click(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// An item of the context menu of a database object of the given type, for the plug-in that
    /// made it.
    /// </summary>
    public class PWContextMenuItem
    {
        public PWContextMenuItem(string a_Text, ObjectType a_ObjectType, IPlugBI a_PlugIn)
        {
            Text = a_Text;
        }

        public string Text { get; private set; }
    }

    public class PWTabPage
    {
    }

    public class PWStatusBarPanel
    {
    }

    public class PWToolBar
    {
    }

    public class PlugInPropertiesEventArgs : EventArgs
    {
    }
}
