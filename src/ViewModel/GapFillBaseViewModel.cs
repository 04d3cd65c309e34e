using GapFillUI.Model;
using Valmebex.MVVM;

namespace DalleRex.GapFillUI.ViewModel
{
    /// <summary>
    /// The base class of all view models
    /// </summary>
    public class GapFillBaseViewModel : ViewModelBase
    {
     }
}
