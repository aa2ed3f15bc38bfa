using System.Collections.ObjectModel;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// The list of view models a page binds to; the bound list follows its adds and removes.
    /// </summary>
    public class ViewModelCollection<T> : ObservableCollection<T> where T : ViewModelBase
    {
    }
}
