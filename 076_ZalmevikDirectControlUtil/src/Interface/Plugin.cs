namespace Zalmevik.DirectControl.Interface
{
    /// <summary>
    /// Context handed to each plug-in when it is loaded.
    /// </summary>
    public interface IPluginContext
    {
    }

    /// <summary>
    /// A plug-in that PluginLoader creates from a plug-in folder and initializes with its context.
    /// </summary>
    public interface IPlugin
    {
        void Initialize(IPluginContext context);
    }
}
