/*
 * Hosts a WPF main window inside this WinForms plug-in form through an ElementHost and connects it
 * to the gap-fill core. On load, the form creates the window, builds its view model from the core,
 * the preselected object and the plug-in, subscribes to the view model's close and send events,
 * and sets the view model as the host's DataContext. Send requests reach the core only while the
 * plug-in reports a data manager connection. Closing unsubscribes both handlers and clears the
 * host, so Load must have run before FormClosing, which reads m_mainViewModel.
 */
using DalleRex.CommonData;
using DalleRex.GapFill;
using DalleRex.PlugIn;
using DalleRex.GapFillUI.ViewModel;
using System;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace DalleRex.GapFillUI
{
    public partial class GapFillUIForm : Form, IPlugInForm
    {
        /// <summary>
        /// Created with only the plug-in when the one-argument constructor is used; the gap-fill
        /// core is then the plug-in's, and the preselected object stays null.
        /// </summary>
        private AutoGapPlugIn m_SourcePlugin;
        private GapFillCore m_objGapFill;
        private PWObject m_SelectedPWObject;
        private ViewModel.GapFillMainWindowViewModel m_mainViewModel;

        /// <summary>
        /// Chains to the three-argument constructor using the plug-in's own core and no preselected
        /// object.
        /// </summary>
        public GapFillUIForm(AutoGapPlugIn objSourcePlugIn)
            : this(objSourcePlugIn, objSourcePlugIn.GapFillCore, null)
        {
        }

        public GapFillUIForm(AutoGapPlugIn objSourcePlugIn, GapFillCore objGapFill, PWObject objPWObject)
        {
            InitializeComponent();
            m_SourcePlugin = objSourcePlugIn;
            m_objGapFill = objGapFill;
            m_SelectedPWObject = objPWObject;
        }

        #region IPlugInForm Members

        public PlugIn.IPlugBI SourcePlugIn
        {
            get { return m_SourcePlugin;}
        }

        /// <summary>
        /// Always false, so the form stays open after it is created.
        /// </summary>
        public bool CloseAfterCreate
        {
            get { return false;}
        }

        /// <summary>
        /// Each read returns a new empty array; the form adds no status bar panels, toolbars or
        /// property pages.
        /// </summary>
        public PlugIn.PWStatusBarPanel[] StatusBarPanels
        {
            get { return new PlugIn.PWStatusBarPanel[0];}
        }

        public PlugIn.PWToolBar[] ToolBars
        {
            get { return new PlugIn.PWToolBar[0]; }
        }

        public void ApplyProperties(object sender, PlugIn.PlugInPropertiesEventArgs e)
        {
        }

        public PlugIn.PWTabPage[] PropertyPages
        {
            get { return new PlugIn.PWTabPage[0]; }
        }


        #endregion

        /// <summary>
        /// e.Set only decides whether the plug-in saves its settings first; the form closes in both
        /// cases.
        /// </summary>
        private void mainViewModel_CloseForm(object sender, BooleanEventArgs e)
        {
            if (e.Set)
            {
                m_SourcePlugin.SaveSettings();
            }                        
            Close();
        }

        private void GapFillUIForm_Load(object sender, EventArgs e)
        {
            GapFillMainWindow objMainPopUp = new GapFillMainWindow();

            elementHost1.Child = objMainPopUp;

            m_mainViewModel = new GapFillMainWindowViewModel(m_objGapFill, m_SelectedPWObject, m_SourcePlugin);

            m_mainViewModel.CloseForm += new BooleanEventHandler(mainViewModel_CloseForm);
            m_mainViewModel.SendForGapFilling += new AutoGapSettingsListEventHandler(m_mainViewModel_SendForGapFilling);

            elementHost1.HostContainer.DataContext = m_mainViewModel;

            elementHost1.Dock = DockStyle.Fill;
        }

        private void m_mainViewModel_SendForGapFilling(object sender, AutoGapSettingsListEventArgs e)
        {            
            // With no data manager connection the request is dropped silently.
            if (m_SourcePlugin.isDataManagerConnected())
            {
                // A result of zero shows the no-gaps message; any other result shows nothing here.
                if (m_objGapFill.FillGapsRequest(e.Settings) == 0)
                {

                    // BeginInvoke posts the message box to the message loop, so it opens after
                    // this event handler has returned, owned by this form.
                    this.BeginInvoke( new Action(() => MessageBox.Show(this, Resources.srNoGaps, Resources.srGapFill, MessageBoxButtons.OK, MessageBoxIcon.Exclamation)));
                }
            }
        }

        private void GapFillUIForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Removal works with a new delegate instance because delegates compare equal by target
            // and method.
            m_mainViewModel.CloseForm -= new BooleanEventHandler(mainViewModel_CloseForm);
            m_mainViewModel.SendForGapFilling -= new AutoGapSettingsListEventHandler(m_mainViewModel_SendForGapFilling);
            // Clearing the DataContext and child means the hosted window no longer references the
            // dropped view model.
            elementHost1.HostContainer.DataContext = null;

            elementHost1.Child = null;
            m_mainViewModel = null;
        }
    }
}
