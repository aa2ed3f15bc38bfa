/*
 * Registers a wizard page whose view type is fixed to T, with a model, a PostEvent callback and a
 * rank that defaults to 1000.
 */
using System;
using System.ComponentModel;

namespace Zalmevik.Cloud.Mobile.Model.SetupWizardModule
{

    internal class WizardPage<T> : IWizardPage, IWizardPageEvent
    {
        public WizardPage()
        {
            PageType = typeof(T);
            Rank = 1000;
        }


        public int Rank { get; set; }
        public Type PageType { get; private set; }
        public INotifyPropertyChanged Model { get; set; }
        public Func<object, bool> PostEvent { get; set; }
    }
}
