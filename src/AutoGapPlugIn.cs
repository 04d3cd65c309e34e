using System;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Valmebex.Utilities;

using DalleRex.CommonData;
using DalleRex.PlugIn;
using DalleRex.DataBaseLibrary;
using DalleRex.Messages;
using DalleRex.GapFill;


namespace DalleRex.GapFillUI
{
	/// <summary>
	/// GapFill.
	/// 
	/// A Plug in for filling data loggers gaps automatically using itns adaptor, from the function activation.
	/// </summary>
	public class AutoGapPlugIn : IPlugBI
	{

		#region Private Attributes
		string m_strPlugID = "Auto Gap Fill";

		IHostBI m_Host;
		DataBase m_objDatabase;
		GapFillCore m_gapFillCore;
		bool m_blnEnabled;
		bool m_ConnectionFailed;
		System.Threading.Timer m_AutoGapScheduleTimer;
		System.Threading.Timer m_AttemptsToConnect;
		System.Threading.TimerCallback m_tcStartAutoGap;
		List<AutoGapSettings> m_WaitingList;
	    IPlugInForm objPlugInForm;
		bool m_Exit;

		#endregion Private Attributes

		#region Interface IPlugBI

		public bool Enabled
		{
			get
			{
				return m_blnEnabled;
			}

			set
			{
				m_blnEnabled = value ;
			}
		}

		public string PlugID
        {
            get
            {
                return m_strPlugID;
            }
        }
        
        public string Name
        {
            get
            {
                return m_strPlugID;
            }
        }

        public string Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public IHostBI Host
        {
            get
            {
                return m_Host ;
            }

            set
            {
                m_Host = value ;
            }
        }

        /// <summary>
        /// Order matters: the core must exist before GetAllowedLoggersList fills its family list,
        /// and the database events are hooked before any build finishes so LoadSettings runs on
        /// that event.
        /// </summary>
        public void Init()
        {
			m_objDatabase = m_Host.GetAppInfo().Database as DataBase;
			m_objDatabase.OnBuildDatabaseFinishEventHandler += new BuildDatabaseFinishEventHandler(m_objDatabase_OnBuildDatabaseFinishEventHandler);
			m_objDatabase.OnRenamePWObjectEventHandler += new RenamePWObjectEventHandler(m_objDatabase_OnRenamePWObjectEventHandler);
			m_objDatabase.OnRemovePWObjectEventHandler += new RemovePWObjectEventHandler(m_objDatabase_OnRemovePWObjectEventHandler);

            m_gapFillCore = new GapFillCore(m_objDatabase);
			GetAllowedLoggersList();
			m_gapFillCore.SendGapRequest += new DalleRex.CommonData.GapsEventHandler(m_gapFillCore_SendGapRequest);

			m_tcStartAutoGap = new System.Threading.TimerCallback(StartAutoGapFill);
		}

		public void Term()
        {
            // Set first so that a timer callback already running sees m_Exit and stops queuing
            // requests or re-arming the schedule.
            m_Exit = true;
			if (m_AutoGapScheduleTimer != null)
			{
				// Change(Infinite, Infinite) stops the timer before Dispose so no further callback is queued.
				m_AutoGapScheduleTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
				m_AutoGapScheduleTimer.Dispose();
			}
			if (m_AttemptsToConnect != null)
			{
				m_AttemptsToConnect.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
				m_AttemptsToConnect.Dispose();
			}

			m_gapFillCore.SendGapRequest -= new DalleRex.CommonData.GapsEventHandler(m_gapFillCore_SendGapRequest);
			m_objDatabase.OnBuildDatabaseFinishEventHandler -= new BuildDatabaseFinishEventHandler(m_objDatabase_OnBuildDatabaseFinishEventHandler);
			m_objDatabase.OnRenamePWObjectEventHandler -= new RenamePWObjectEventHandler(m_objDatabase_OnRenamePWObjectEventHandler);
			m_objDatabase.OnRemovePWObjectEventHandler -= new RemovePWObjectEventHandler(m_objDatabase_OnRemovePWObjectEventHandler);
			m_gapFillCore = null;
			//NOTE: We must release the object otherwise it won't be disposed - the user won't be able to delete the DB
			//		because the file will still be locked.
			m_objDatabase = null;
        }

        public bool Support(string Action)
        {
            //this plug in does not support any action
            return false;
        }

        public bool Exec(PlugCmd Cmd)
        {
            switch (Cmd.Cmd)
            {
                case "sentpwobject":
				m_Host.CreatePlugInForm(this, (int)FormID.AutoGapFill, (PWObject)Cmd.ArgIn, PlugInFormFlags.None);
                    return true;
                default:
                    return false;
            }
        }


        public void ApplyProperties(Object sender, PlugInPropertiesEventArgs e)
        {
            //no properties to apply
        }

        private enum FormID
        {
            AutoGapFill = 0
        }
        private delegate IPlugInForm CreateFormDelegate(int iPlugInFormID, object objData);
        
        /// <summary>
        /// Raise plug in
        /// </summary>
        /// <param name="iPlugInFormID">plug in form id. In this case we only have one possible form.</param>
        /// <param name="objData">contains initial settings of the form. In this cas eit is the root object in the tree.</param>
        /// <returns>IPlugInForm</returns>
        public IPlugInForm CreateForm(int iPlugInFormID, Object objData)
        {
            // Forms must be created on the UI thread that owns MainForm, so calls from other
            // threads are marshalled there and re-enter this method.
            if (m_Host.MainForm.InvokeRequired)
            {
                //The MainForm runs on its own thread,  
                //so it is created here on that thread using an invoke (Delegate)
                return (IPlugInForm)m_Host.MainForm.Invoke(new CreateFormDelegate(CreateForm), iPlugInFormID, objData);
            }
            objPlugInForm = null;
            switch (iPlugInFormID)
            {

                case (int)FormID.AutoGapFill:
                    objPlugInForm = new GapFillUIForm(this, m_gapFillCore, (PWObject)objData);
                break;

            }
            return objPlugInForm;
        }


        public PWTabPage[] PropertyPages
        {
            //no property page available for this plugin for now
            get { return null; }
        }

        public PWStatusBarPanel[] StatusBarPanels
        {
            get { return null; }
        }

        public PWToolBar[] ToolBars
        {
            get { return null; }
        }

        public PWMenuItem[] MenuItems
        {
            get 
            {
				PWMenuItem pwMenu = new PWMenuItem(Resources.srAutoGapMenu, Resources.srGapMenu, this);
				pwMenu.Click += new EventHandler(mnuAutoGapClick);
				return new PWMenuItem[] { pwMenu };
			}
        }

        public PWContextMenuItem[] ContextMenuItems(string a_strLoggerFamily, PWObject objPWObject)
        {
			// Root and group nodes never get the entry. A site gets it only with a phone number
			// and an allowed logger family; every other object type always gets it.
			if (objPWObject.DataObjectType != ObjectType.Root && objPWObject.DataObjectType != ObjectType.Group)
			{
				if (!objPWObject.IsSite() || (!string.IsNullOrEmpty(objPWObject.PhoneNumber) && m_gapFillCore.AllowedLoggerFamilies.Contains(objPWObject.LoggerFamily)))
				{
					PWContextMenuItem pwContextMenu = new PWContextMenuItem(Resources.srAutoGapMenu, objPWObject.DataObjectType, this);
					return new PWContextMenuItem[] { pwContextMenu };
				}
			}
			return null;
        }

        #endregion Interface IPlugBI

		/// <summary>
		/// The gap-fill core that the settings window fills gaps through.
		/// </summary>
		public GapFillCore GapFillCore
		{
			get
			{
				return m_gapFillCore;
			}
		}

		// WARNING!!!!!!!!WARNING!!!!!!!!WARNING!!!!!!!!WARNING!!!!!!!!WARNING!!!!!!!!
		//This function may only be called DIRECTLY after DataBase Initialization. otherwise the connection won't be made.
		public void LoadSettings()
		{
			System.Console.WriteLine("AutoGap LoadSettings");
			ConfigFile XMLInfo = new ConfigFile(m_objDatabase.DataBaseLocation);
			m_gapFillCore.SettingsList.Clear();
			m_blnEnabled = false;
			m_ConnectionFailed = false;
			XmlNodeList AutoGapElements = XMLInfo.GetXMLChildNodes(XML_AUTO_GAP_FILL);
			if (AutoGapElements != null)
			{
				// Each element becomes one AutoGapSettings; one whose object the database no longer
				// holds is dropped, as a removed object's entry is. A missing settings child marks
				// the entry as using its parent's settings.
				foreach (XmlElement node in AutoGapElements)
				{
					ObjectType parentType = new ObjectType();
					PWObject objPWObject = null;
					PWObject objParent = null;
					TimeSpan scanCicle = TimeSpan.Zero;
					TimeSpan scanScope = TimeSpan.Zero;
					DateTime scanTime = DateTime.MinValue;
					// Treat this case as null, because default is true
					bool? Selected = false;
					bool OwnSettings = false;

					XmlAttribute attr = node.Attributes[XML_ATTRIBUTE_PARENT_TYPE];
					if (attr != null)
					{
						parentType = (ObjectType)Enum.Parse(typeof(ObjectType), attr.Value);
					}
					attr = node.Attributes[XML_ATTRIBUTE_PARENT];
					if (attr != null)
					{
						objParent = m_objDatabase.FindObject(attr.Value, parentType, null, false);
					}

					attr = node.Attributes[XML_ATTRIBUTE_TYPE];
					if (attr != null)
					{
						// Reuses parentType to hold the object's own type once the parent has been
						// looked up, so the parent lookup must come first.
						parentType = (ObjectType)Enum.Parse(typeof(ObjectType), attr.Value);
					}
					attr = node.Attributes[XML_ATTRIBUTE_DESCRIPTION];
					if (attr != null)
					{
						objPWObject = m_objDatabase.FindObject(attr.Value, parentType, objParent, false);
					}
					
					attr = node.Attributes[XML_ATTRIBUTE_ENABLED];
					if (attr != null)
					{
						// Handle the null case
						if (attr.Value == null){
							Selected = null;
						}
						else // Remain unchanged
						{
							bool value;
							// An unparsable value leaves value false, so the entry loads as not
							// selected.
							bool.TryParse(attr.Value, out value);
							Selected = value;
						}
								
					}

					XmlElement childNode = (XmlElement)node.FirstChild;
					// Assignment inside the condition: OwnSettings is true when own settings
					// exist, which is passed negated to the constructor.
					if (OwnSettings = (childNode != null)) {
						attr = childNode.Attributes[XML_ATTRIBUTE_SCAN_FREQUENCY];
						if (attr != null)
						{
							TimeSpan.TryParse(attr.Value, out scanCicle);
						}
						attr = childNode.Attributes[XML_ATTRIBUTE_SCAN_TIME];
						if (attr != null)
						{
							// Read with the invariant culture to match how SaveSettings writes it,
							// so the file reads back the same under any regional setting.
							DateTime.TryParse(attr.Value, System.Globalization.DateTimeFormatInfo.InvariantInfo, System.Globalization.DateTimeStyles.AssumeLocal, out scanTime);
						}
						attr = childNode.Attributes[XML_ATTRIBUTE_SCAN_SCOPE];
						if (attr != null)
						{
							TimeSpan.TryParse(attr.Value, out scanScope);
						}
					}
					
					if (objPWObject == null)
						continue;
					AutoGapSettings settingsNode = new AutoGapSettings(scanCicle, scanTime, scanScope, objPWObject, !OwnSettings);
					settingsNode.Selected = Selected;
					m_gapFillCore.SettingsList.Add(settingsNode);

				}

			}

			// The stored flag overrides the default; LoadSettings itself only passes false as that
			// default.
			Enabled = XMLInfo.GetBoolean(XML_AUTO_GAP_FILL, XML_ATTRIBUTE_ENABLED, Enabled);
			CheckAutoGapFillThread();
		}

		public void SaveSettings()
		{
			ConfigFile XMLInfo = new ConfigFile(m_objDatabase.DataBaseLocation);
			m_ConnectionFailed = false;
			// Enabled is true whenever at least one entry exists, even if every entry is
			// unselected.
			Enabled = m_gapFillCore.SettingsList.Count > 0;
			XMLInfo.SetBoolean(XML_AUTO_GAP_FILL, XML_ATTRIBUTE_ENABLED, Enabled);
			XMLInfo.SetDateTime(XML_AUTO_GAP_FILL, XML_ATTRIBUTE_LAST_SCANNED, DateTime.Now);
			XmlElement Parent = XMLInfo.GetXMLElement(XML_AUTO_GAP_FILL);
			// All children are removed and rewritten, so the list in memory is the only source and
			// stale entries disappear.
			while (Parent.FirstChild != null)
			{
				Parent.RemoveChild(Parent.FirstChild);
			}

			if (m_gapFillCore.SettingsList.Count > 0)
			{
				foreach (AutoGapSettings settingsItem in m_gapFillCore.SettingsList)
				{
					XmlNode settingsNode = Parent.AppendChild(XMLInfo.CreateElement(XML_ELEMENT_AUTOGAP_OBJECT));
					settingsNode.Attributes.Append(XMLInfo.CreateAttribute(XML_ATTRIBUTE_DESCRIPTION)).Value = settingsItem.PwSettingsObject.Name;
					settingsNode.Attributes.Append(XMLInfo.CreateAttribute(XML_ATTRIBUTE_TYPE)).Value = settingsItem.PwSettingsObject.DataObjectType.ToString();
					settingsNode.Attributes.Append(XMLInfo.CreateAttribute(XML_ATTRIBUTE_ENABLED)).Value = settingsItem.Selected.ToString();
					// Logging functions are looked up under their parent on load, so the parent's
					// name and type must be stored with them.
					if (settingsItem.PwSettingsObject.IsLoggingFunction())
					{
						settingsNode.Attributes.Append(XMLInfo.CreateAttribute(XML_ATTRIBUTE_PARENT)).Value = settingsItem.PwSettingsObject.Parent.Name;
						settingsNode.Attributes.Append(XMLInfo.CreateAttribute(XML_ATTRIBUTE_PARENT_TYPE)).Value = settingsItem.PwSettingsObject.Parent.DataObjectType.ToString();
					}

					// Entries that follow their parent's settings store no settings child; on
					// load, the missing child restores ParentSettings.
					if (!settingsItem.ParentSettings){
						XmlNode childNode = settingsNode.AppendChild(XMLInfo.CreateElement(XML_ELEMENT_AUTOGAP_SETTINGS));
						childNode.Attributes.Append(XMLInfo.CreateAttribute(XML_ATTRIBUTE_SCAN_FREQUENCY)).Value = settingsItem.Frequency.ToString();
						childNode.Attributes.Append(XMLInfo.CreateAttribute(XML_ATTRIBUTE_SCAN_TIME)).Value = settingsItem.StartingTime.ToString(System.Globalization.DateTimeFormatInfo.InvariantInfo);
						childNode.Attributes.Append(XMLInfo.CreateAttribute(XML_ATTRIBUTE_SCAN_SCOPE)).Value = settingsItem.Scope.ToString();
					}


				}
			}
			XMLInfo.SetXMLElement(Parent);
			CheckAutoGapFillThread();
		}

		public bool isDataManagerConnected()
		{
			bool bRetVal = false;
			ArrayList integratedBack = new ArrayList();
			PlugCmd postCmd = new PlugCmd(this, "", "isconnected", null);
			m_Host.ExecuteReturn(postCmd, out integratedBack);
			// The first reply with a non-null result decides; with no reply the data manager
			// counts as disconnected.
			foreach (PlugCmd cmd in integratedBack)
			{
				//check that there is not an error
				if (cmd.ArgOut != null)
				{
					bRetVal = (bool)(cmd.ArgOut);
					break;
				}
			}
			return bRetVal;
		}


		private void GetAllowedLoggersList()
		{
			if (m_Host != null)
			{
				PlugCmd postCmd = new PlugCmd(this, "", "gapfillallowed", null);
				ArrayList integratedBack = new ArrayList();
				m_Host.ExecuteReturn(postCmd, out integratedBack);
				m_gapFillCore.UpdateLoggerList((from p in integratedBack.Cast<PlugCmd>() where p.ArgOut != null select p.ArgOut.ToString()));
			}
		}

		private void CheckAutoGapFillThread(){
			// After Term, no scheduling happens.
			if (m_Exit)
				return;
			if (m_WaitingList != null)
				m_WaitingList.Clear();
			else
				m_WaitingList = new List<AutoGapSettings>();

			if (m_blnEnabled)
			{
				// m_Exit is always already false here, since the method returns on true.
				m_Exit = false;
				if (m_AutoGapScheduleTimer != null)
					m_AutoGapScheduleTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
				else
					m_AutoGapScheduleTimer = new System.Threading.Timer(m_tcStartAutoGap, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

				// After five minutes of failed connection the next attempt is pushed out 30
				// minutes, ignoring the per-entry schedule.
				if (m_ConnectionFailed)
				{
					m_AutoGapScheduleTimer.Change(new TimeSpan(0, 30, 0), new System.TimeSpan(-1));
					return;
				}
				// Selected entries whose parent settings allow a run are grouped by time until
				// due, and only the group due first is queued. The clock is read once, so entries
				// due at one time get one key.
				DateTime now = DateTime.Now;
				var entriesByTimeout =  
					(from p in m_gapFillCore.SettingsList
					 where p.Selected == true && m_gapFillCore.GetParentSettings(p)
					select p).ToLookup(p => CalculateTimeout(p, now), p => p);

				if (entriesByTimeout.Count > 0)
				{
					var groupedItems = entriesByTimeout.OrderBy(p => p.Key).First();
					m_WaitingList.AddRange(groupedItems);
					// The period of -1 makes the timer fire once; each run re-arms it through
					// SaveSettings.
					m_AutoGapScheduleTimer.Change(groupedItems.Key, new TimeSpan(-1));
				}
			}
			else if (m_AutoGapScheduleTimer != null)
				m_AutoGapScheduleTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

		}

		private TimeSpan CalculateTimeout(AutoGapSettings objSettings, DateTime a_Now)
		{
			// A start time already past adds whole periods up to the first run after now. Example:
			// start 08:00, now 11:00, period 2 h gives -3 h + 2 * 2 h = 1 h. Only a zero period
			// leaves it past, and zero means run now. The timer drops what is under a millisecond,
			// so the timeout is rounded up to one: fired early, the run would leave the starting
			// time as it is and run again at once.
			long ticks = objSettings.StartingTime.Ticks - a_Now.Ticks;
			if (objSettings.StartingTime < a_Now && objSettings.Frequency.Ticks > 0) // the next run is whole periods after the starting time
				ticks += (-ticks / objSettings.Frequency.Ticks + 1) * objSettings.Frequency.Ticks;
			if (ticks <= 0)
				return TimeSpan.Zero;
			return new TimeSpan((ticks + TimeSpan.TicksPerMillisecond - 1) / TimeSpan.TicksPerMillisecond * TimeSpan.TicksPerMillisecond);
		}


		private void StartAutoGapFill(Object stateInfo)
		{
			if (isDataManagerConnected()){
				m_ConnectionFailed = false;
				m_AutoGapScheduleTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
				// Each entry gets its own event passed with its request; the events are not waited
				// on here.
				System.Threading.ManualResetEvent[] doneEvents = new System.Threading.ManualResetEvent[m_WaitingList.Count];
				int i;
				for (i = 0; i < m_WaitingList.Count; i++)
				{
					if (!m_Exit)
					{
						// Create a manual reset events and pass them to GapFillCallback
						// of the ThreadPool.
						doneEvents[i] = new System.Threading.ManualResetEvent(false);
						GapFillCallback workerState = new GapFillCallback(m_WaitingList[i], doneEvents[i]);
						m_gapFillCore.FillGapsRequest(workerState);
					}
				}
				// Saving stamps the last-scanned time and, through CheckAutoGapFillThread,
				// schedules the next run.
				SaveSettings();
			}
			else
			{
				// Only one five-minute timer exists at once; when it fires, m_ConnectionFailed
				// switches scheduling to the 30-minute retry, until a run connects.
				if (m_AttemptsToConnect == null && !m_ConnectionFailed)
				{
					m_AttemptsToConnect = new System.Threading.Timer(UnableToConnect, null, TimeSpan.FromMinutes(5), new System.TimeSpan(-1));
				}
				CheckAutoGapFillThread();
			}
		}

		private void UnableToConnect(Object obj)
		{
			if (m_AttemptsToConnect != null)
			{
				m_AttemptsToConnect.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
				m_AttemptsToConnect.Dispose();
			}
			m_AttemptsToConnect = null;
			m_ConnectionFailed = true;
		}

        private void mnuAutoGapClick(object sender, System.EventArgs ea)
        {
            try
            {
                if (sender != null)
                {
					m_Host.CreatePlugInForm(this, (int)FormID.AutoGapFill, null, PlugInFormFlags.None);
                }
            }
            catch (Exception e)
            {
                // Any failure opening the form is rethrown with a localised message, keeping the
                // cause as inner exception.
                throw new Exception(Resources.srInitErrorAutoGap, e);
            }
        }

		//objDataBase EventHandlers
		private void m_objDatabase_OnBuildDatabaseFinishEventHandler(object sender, DataBaseBuildEventArgs e)
		{
			LoadSettings();
		}

		private void m_objDatabase_OnRemovePWObjectEventHandler(object sender, PWObjectEventArgs e)
		{
			// Returns right after Remove, so the modified list is never enumerated again; only the
			// first match is removed.
			foreach (AutoGapSettings settings in m_gapFillCore.SettingsList)
			{
				if (settings.PwSettingsObject == e.PWObject)
				{
					m_gapFillCore.SettingsList.Remove(settings);
					SaveSettings();//save config file
					return;
				}
			}
		}

		private void m_objDatabase_OnRenamePWObjectEventHandler(object sender, RenamePWObjectEventArgs e)
		{
			foreach (AutoGapSettings settings in m_gapFillCore.SettingsList)
			{
				if (settings.PwSettingsObject == e.PWObject)
				{
					// Saving rewrites the name, because entries are stored by the object's current
					// name.
					SaveSettings();//save config file
					return;
				}
			}
		}

        private bool m_gapFillCore_SendGapRequest(object obj, GapsEventArgs args)
        {
			ArrayList integratedBack = new ArrayList();
			integratedBack.Add(args);

			PlugCmd postCmd = new PlugCmd(this, "", "fillgaps", integratedBack);
			m_Host.ExecuteReturn(postCmd, out integratedBack);
			GapsEventArgs ArgOut = null;
			if (integratedBack != null && integratedBack.Count > 0)
			{
				foreach (PlugCmd cmd in integratedBack)
				{
					//check that there is not an error
					if (cmd.ArgOut != null)
					{
						foreach (object item in cmd.ArgOut as ArrayList)
						{
							ArgOut = (GapsEventArgs) item;
							break;
						}
						break;
					}
				}

				// Succeeds only if the first reply with a result has a first item reporting all
				// messages sent; no reply counts as failure.
				return ArgOut != null && ArgOut.allMessagesSent;
			}
			return false;
		}

        #region XML Attributes

		private const string XML_AUTO_GAP_FILL = "AutoGapFill";
		private const string XML_ATTRIBUTE_PARENT_TYPE = "parenttype";
		private const string XML_ATTRIBUTE_PARENT = "parent";
		private const string XML_ATTRIBUTE_TYPE = "type";
		private const string XML_ATTRIBUTE_DESCRIPTION = "description";
		private const string XML_ATTRIBUTE_ENABLED = "enabled";
		private const string XML_ATTRIBUTE_SCAN_FREQUENCY = "scanfrequency";
		private const string XML_ATTRIBUTE_SCAN_TIME = "scantime";
		private const string XML_ATTRIBUTE_SCAN_SCOPE = "scanscope";
		private const string XML_ATTRIBUTE_LAST_SCANNED = "lastscanned";
		private const string XML_ELEMENT_AUTOGAP_OBJECT = "AutoGapObject";
		private const string XML_ELEMENT_AUTOGAP_SETTINGS = "AutoGapSettings";
        #endregion

	}
}
