// Stand-in for Valmebex.MVVM.ViewModelBase: the base of view models that tell their views of changes.
using System.ComponentModel;

namespace Valmebex.MVVM
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string a_PropertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(a_PropertyName));
        }
    }
}
