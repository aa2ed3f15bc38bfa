using System.ComponentModel;
using System.Drawing;
using System.Threading;
using Zalmevik.Garratia.Windows.Wizard;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    /// <summary>
    /// A wizard page with the tall picture down its left side (the welcome and finish pages),
    /// driven by a model like PageBase.
    /// </summary>
    public class LeftBannerPage : WizardWelcomePage
    {
        private readonly SynchronizationContext m_synchronizationContext;

        private INotifyPropertyChanged m_model;

        public LeftBannerPage()
        {
            if (!DesignMode)
            {
                m_synchronizationContext = SynchronizationContext.Current;
            }
        }

        public INotifyPropertyChanged Model
        {
            get { return m_model; }
            set
            {
                if (m_model != null)
                {
                    m_model.PropertyChanged -= ModelPropertyChangedHandler;
                }

                m_model = value;

                if (m_model != null)
                {
                    m_model.PropertyChanged += ModelPropertyChangedHandler;
                    InitializeFromModel();
                }
            }
        }

        public Image BannerImage
        {
            get { return pictureBox1.BackgroundImage; }
            set { pictureBox1.BackgroundImage = value; }
        }

        protected virtual void ModelPropertyChanged(string propertyName)
        {
        }

        protected virtual void InitializeFromModel()
        {
        }

        private void ModelPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            if (m_synchronizationContext != null && m_synchronizationContext != SynchronizationContext.Current)
            {
                m_synchronizationContext.Post(obj => ModelPropertyChanged((string)obj), e.PropertyName);
            }
            else
            {
                ModelPropertyChanged(e.PropertyName);
            }
        }
    }
}
