/*
 * Base wizard page that binds to a model raising property-change notifications and exposes the
 * header banner's image, text colour and text positions. The constructor captures the creating
 * thread's synchronization context. Notifications raised on any other thread are posted back to
 * that context before reaching ModelPropertyChanged. Subclasses override InitializeFromModel,
 * which runs when a non-null model is assigned, and ModelPropertyChanged, which runs for every
 * later property change.
 */
using System.Windows.Forms;
using System.ComponentModel;
using Zalmevik.Garratia.Windows.Wizard;
using System.Drawing;
using Zalmevik.Garratia;
using System.Threading;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
  public partial class PageBase : WizardPage
  {
    /// <summary>
    /// Stays null in design mode or when the constructing thread has no current context; change
    /// notifications then run on whatever thread raised them.
    /// </summary>
    private readonly SynchronizationContext m_synchronizationContext;

    public PageBase()
    {
      InitializeComponent();
      AllowBack = true;

      if (!DesignMode)
      {
        m_synchronizationContext = SynchronizationContext.Current;
      }
    }

    /// <summary>
    /// Gets a value that determine whether back button should be displayed
    /// </summary>
    public bool AllowBack { get; protected set; }

    private INotifyPropertyChanged m_model;
    public INotifyPropertyChanged Model
    {
      get { return m_model; }
      // Unsubscribes the old model before replacing it, so the page never handles events from two
      // models. Assigning the same instance again removes and re-adds the single subscription and
      // re-runs InitializeFromModel.
      set
      {
        if (m_model != null)
        {
          m_model.PropertyChanged -= m_model_PropertyChanged;
        }

        m_model = value;

        if (m_model != null)
        {
          m_model.PropertyChanged += m_model_PropertyChanged;

          InitializeFromModel();
        }
      }
    }

    public Image BannerImage
    {
      get
      {
        return m_headerPanel.BackgroundImage;
      }
      set
      {
        m_headerPanel.BackgroundImage = value;
      }
    }

    public Color BannerTextColor
    {
      get
      {
        // Returns only the title colour; the setter keeps the description in step, so the two
        // match unless changed directly.
        return m_headerTitle.ForeColor;
      }
      set
      {
        m_headerTitle.ForeColor = value;
        m_headerDescription.ForeColor = value;
      }
    }

    public Point TitleLocation
    {
      get
      {
        return m_headerTitle.Location;
      }
      set
      {
        m_headerTitle.Location = value;
      }
    }

    public Point DescriptionLocation
    {
      get
      {
        return m_headerDescription.Location;
      }
      set
      {
        m_headerDescription.Location = value;
      }
    }

    internal virtual void Initialize(IWizardPage config)
    {

    }

    /// <summary>
    /// Respond to model property changed
    /// </summary>
    protected virtual void ModelPropertyChanged(string propertyName)
    {
    }

    /// <summary>
    /// Initialize page controls from model
    /// </summary>
    protected virtual void InitializeFromModel()
    {
    }

    private void m_model_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Posting is asynchronous, so the handler returns before the subclass runs; the property
      // name travels as the post state and is cast back to string.
      if (m_synchronizationContext != null && (m_synchronizationContext != (SynchronizationContext.Current)))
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
