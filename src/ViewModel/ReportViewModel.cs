/*
 * Holds the statistics shown for the selected tree node; AssignReport keeps it to one entry,
 * replaced whenever the main window reports a new selection.
 */
using GapFillUI.Model;
using Valmebex.MVVM;
using DalleRex.GapFill;
using System.Collections.ObjectModel;

namespace DalleRex.GapFillUI.ViewModel
{
    public class ReportViewModel : GapFillBaseViewModel
    {
        #region members

        private ObservableCollection<GapFillStatisticsItemViewModel> m_ReportStatistics;

        #endregion // members

        #region Properties

        public ObservableCollection<GapFillStatisticsItemViewModel> ReportStatistics
        {
            get
            {
                return m_ReportStatistics;
            }
            set
            {
                m_ReportStatistics = value;
                OnPropertyChanged("ReportStatistics");
            }
        }




        #endregion // Properties

        #region Constructor

        public ReportViewModel()
        {         
            m_ReportStatistics = new ObservableCollection<GapFillStatisticsItemViewModel>();
        }

        /// <summary>
        /// Clears before adding, so the bound collection shows only the newest node's statistics,
        /// built from the node and the gap-fill core.
        /// </summary>
        public void AssignReport(DatabaseItemViewModel a_selectedItem, GapFillCore a_gapFillCore)
        {
            m_ReportStatistics.Clear();            
            this.ReportStatistics.Add(new GapFillStatisticsItemViewModel(a_selectedItem, a_gapFillCore));
        }


        #endregion
    }
}
