/*
 * Builds a tree of gap-fill statistics rows from a database tree node. A non-root node is first
 * replaced by its parent; a site then gets one row per date and count pair in its settings'
 * statistics, while any other root recurses into its child roots. Rows that have children show the
 * sum of their children's counts and a blank date.
 */
using System;
using DalleRex.CommonData;
using System.Collections.ObjectModel;
using DalleRex.GapFill;
using System.Collections.Generic;
using DalleRex.DataBaseLibrary;
using System.Linq;

namespace DalleRex.GapFillUI.ViewModel
{
    public class GapFillStatisticsItemViewModel : GapFillBaseViewModel
    {
        private string m_Name;
        private DateTime m_SentDate;
        private int m_MessagesSent;
        private ObservableCollection<GapFillStatisticsItemViewModel> m_Children;

        public GapFillStatisticsItemViewModel(DatabaseItemViewModel dbViewItem, GapFillCore a_gapFillCore)
        {
            // Swapping a leaf for its parent lets the cast to RootViewModel below succeed; the
            // cast throws if the parent is not a RootViewModel.
            if (!(dbViewItem is RootViewModel))
            {
                dbViewItem = dbViewItem.ParentItemViewModel;
            }
            m_Name = dbViewItem.AssignedPWObject.Name;
            
            m_Children = new ObservableCollection<GapFillStatisticsItemViewModel>();

            AddChildren((RootViewModel)dbViewItem, a_gapFillCore);            
        }

        /// <summary>
        /// Rows made here leave Children null, which TestHasChildren treats as having no children.
        /// </summary>
        public GapFillStatisticsItemViewModel(string a_Name, DateTime a_sentDate, int a_messagesCount)
        {
            m_Name = a_Name;
            m_SentDate = a_sentDate;
            m_MessagesSent = a_messagesCount;
        }

        public int MessagesSent
        {
            get 
            {
                // Sums recursively: children with 3 and 5 messages give 8, and a parent of that
                // row counts the same 8.
                if (TestHasChildren())
                    return Children.Sum(p => p.MessagesSent);
                else
                    return m_MessagesSent; }
            set { m_MessagesSent = value; }
        }

        public string SentDate
        {
            get
            {
                if (TestHasChildren())
                    return string.Empty;
                else
                    return m_SentDate.ToShortDateString();}
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public ObservableCollection<GapFillStatisticsItemViewModel> Children
        {
            get { return m_Children; }
            set { m_Children = value; }
        }

        bool TestHasChildren()
        {
            if (Children != null && Children.Count > 0)
               return true;
            else
               return false;

        }

        private void AddChildren(RootViewModel rootViewItem, GapFillCore a_gapFillCore)
        {
            if (rootViewItem.AssignedPWObject.IsSite())
            {
                AutoGapSettings settings = a_gapFillCore.AssignConfigData(rootViewItem.AssignedPWObject);
 
                foreach (KeyValuePair<DateTime, int> stats in settings.GapStatistics)
                {
                    // Date rows carry no name; the key becomes the date and the value the count.
                    m_Children.Add(new GapFillStatisticsItemViewModel("", stats.Key, stats.Value));
                }

                if (m_Children.Count == 0)
                {
                    // A site with no statistics still gets one row dated today with a count of 0.
                    m_Children.Add(new GapFillStatisticsItemViewModel("", DateTime.Today, 0));
                }
            }
            else
            {
                // The foreach cast throws if any child is not a RootViewModel.
                foreach (RootViewModel childRoot in rootViewItem.Children)
                {
                    m_Children.Add(new GapFillStatisticsItemViewModel(childRoot, a_gapFillCore));
                }
            }
        }
    }
}
