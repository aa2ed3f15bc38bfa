using System;
using System.IO;
using System.Linq;
using Xunit;
using Zalmevik.DirectControl.Interface;
using Zalmevik.DirectControl.Util.Plugin;

namespace Security.Tests.Windows
{
    /// <summary>
    /// A plug-in as a plug-in assembly holds it: public, with a parameterless constructor.
    /// </summary>
    public class SamplePlugin : IPlugin
    {
        public IPluginContext Context;

        public void Initialize(IPluginContext context)
        {
            Context = context;
        }
    }

    public class SampleContext : IPluginContext
    {
    }

    public class PluginLoaderTests
    {
        private class Loader : PluginLoader<IPlugin, IPluginContext>
        {
            public override string Name { get { return "Test plug-ins"; } }
            public override string DefaultPluginDirectory { get { return "Plugins"; } }
        }

        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "plugins_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void Load_CreatesAndInitializesThePluginsOfTheFolder()
        {
            string dir = NewFolder();
            File.Copy(typeof(SamplePlugin).Assembly.Location, Path.Combine(dir, "Sample.Plugins.dll"));
            SampleContext context = new SampleContext();

            Loader loader = new Loader();
            loader.Load(dir, context);

            IPlugin plugin = Assert.Single(loader.Plugins.Where(p => p.GetType().Name == "SamplePlugin"));
            Assert.Same(context, plugin.GetType().GetField("Context").GetValue(plugin));
        }

        [Fact]
        public void Load_SkipsAFileThatIsNoAssembly_AndCreatesAMissingFolder()
        {
            string dir = NewFolder();
            File.WriteAllText(Path.Combine(dir, "broken.dll"), "not an assembly");
            File.Copy(typeof(SamplePlugin).Assembly.Location, Path.Combine(dir, "Sample.Plugins.dll"));
            string missing = Path.Combine(NewFolder(), "later");

            Loader loader = new Loader();
            loader.Load(dir, new SampleContext());
            loader.Load(missing, new SampleContext());

            Assert.Single(loader.Plugins.Where(p => p.GetType().Name == "SamplePlugin"));
            Assert.True(Directory.Exists(missing));
        }
    }
}
