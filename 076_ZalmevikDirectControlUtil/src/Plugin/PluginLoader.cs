/**
 * PluginLoader.cs
 *  This Class is created to load the plugin assemblies.
 *  It load assemblies from specified directory and instantiate the plugin object
 *  that are inherited from the IPlugin interface.
 */

using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Security;
using Zalmevik.DirectControl.Interface;

namespace Zalmevik.DirectControl.Util.Plugin
{
    /// <summary>
    /// Scans a folder for DLLs, creates each public, non-abstract class that implements IPlugin and
    /// casts to PluginT, then initializes it with the context. Loaded plugins build up in Plugins
    /// across calls and are never removed.
    /// </summary>
    public abstract class PluginLoader<PluginT,ContextT>
        where PluginT : class, IPlugin
        where ContextT : class, IPluginContext
    {
        /// <summary>
        /// The plugin directory.
        /// </summary>
        private string m_pluginDirectory;

        /// <summary>
        /// Gets the name of the loader.
        /// </summary>
        public abstract string Name
        {
            get;
        }

        /// <summary>
        /// Gets the default plugin directory.
        /// </summary>
        public abstract string DefaultPluginDirectory
        {
            get;
        }

        /// <summary>
        /// Gets or sets the plugin directory.
        /// </summary>
        /// <value>The plugin directory.</value>
        public virtual string PluginDirectory
        {
            get
            {
                // -----------------------------------------------------------
                // If the plugin directory is not specified, then we will
                // fall back to the default plugin directory.
                // -----------------------------------------------------------
                if (!String.IsNullOrEmpty(m_pluginDirectory))
                {
                    // An empty string counts as unset, so assigning "" gives back the default
                    // directory and not "".
                    return m_pluginDirectory;
                }
                else
                {
                    return DefaultPluginDirectory;
                }
            }
            set
            {
                m_pluginDirectory = value;
            }
        }

        /// <summary>
        /// The plugin list
        /// </summary>
        private List<PluginT> m_plugins = new List<PluginT>();

        /// <summary>
        /// The list of assemblies being loaded
        /// </summary>
        private IList<string> m_loadedAssemblies = new List<string>();

        /// <summary>
        /// Gets the plugins.
        /// </summary>
        /// <value>The plugins.</value>
        public ICollection<PluginT> Plugins
        {
            get
            {
                return m_plugins;
            }
        }

        /// <summary>
        /// Gets the default plugins path.
        /// </summary>
        /// <value>The default plugins path.</value>
        public string DefaultPluginsPath
        {
            get
            {
                string DefaultPath;

                // With no install path, the default directory name is used as is, so a relative
                // value resolves against the process's current directory.
                if (String.IsNullOrEmpty(Paths.InstallPath))
                {
                    DefaultPath = DefaultPluginDirectory;
                }
                else
                {
                    DefaultPath = Path.Combine(Paths.InstallPath, DefaultPluginDirectory);
                }

                return DefaultPath;
            }
        }

        /// <summary>
        /// Loads the assembly from default plugin directory
        /// </summary>
        public void Load(ContextT context)
        {
            // This goes through DefaultPluginsPath, which joins the install path, not through
            // PluginDirectory, so a value set on PluginDirectory is not used here.
            Load(DefaultPluginsPath, context);
        }

        /// <summary>
        /// Loads the specified assembly that contain plugin
        /// </summary>
        /// <param name="asm">The assembly.</param>
        public void Load(Assembly asm, ContextT context)
        {
            // -----------------------------------------------------------
            //  Only load plugin if it hasn't been loaded previously
            // -----------------------------------------------------------
            if (!m_loadedAssemblies.Contains(asm.FullName))
            {
                // The check only looks at assemblies that already yielded a plugin. An assembly
                // whose types all failed to cast is never recorded, so it is scanned again on
                // every call.
                List<Type> pluginClasses = GetPluginType(asm);
                CreateInstances(pluginClasses, context);
            }
        }

        /// <summary>
        /// Loads plugin using specified directory
        /// </summary>
        /// <param name="directoryPath">The directory path.</param>
        public void Load(string directoryPath, ContextT context)
        {
            DirectoryInfo pluginDir = null;
            // ----------------------------------------------------------------------
            // Get the plugin directory
            // ----------------------------------------------------------------------
            try
            {
                // A missing directory is created, so loading from a new path gives an empty folder
                // and no plugins, not an error. Failures during Create, such as IOException or
                // UnauthorizedAccessException, are not in the catch list and reach the caller.
                pluginDir = new DirectoryInfo(directoryPath);
                if (!pluginDir.Exists)
                {
                    pluginDir.Create();
                }
            }
            catch (ArgumentNullException e)
            {
                Trace.Error("Failed to load plugin, invalid plugin directory", e);
                // Any caught failure leaves pluginDir null, so the scan below is skipped and no
                // plugins are added. The caller sees only the trace.
                pluginDir = null;
            }
            catch (SecurityException e)
            {
                Trace.Error("Failed to load plugin", e);
                pluginDir = null;
            }
            catch (ArgumentException e)
            {
                Trace.Error("Failed to load plugin", e);
                pluginDir = null;
            }
            catch (PathTooLongException e)
            {
                Trace.Error("Failed to load plugin, invalid plugin directory", e);
                pluginDir = null;
            }

            // ----------------------------------------------------------------------
            // Instantiate plugin if specified plugin directory is valid
            // ----------------------------------------------------------------------
            if (pluginDir != null)
            {
                // Loading from a directory does not check the loaded-assembly list, so calling
                // this twice on the same folder creates and initializes a second instance of every
                // plugin.
                List<Type> pluginClasses = GetPluginType(pluginDir);
                CreateInstances(pluginClasses, context);
            }
        }

        /// <summary>
        /// Creates the instances of plugin from list of type and associated context.
        /// </summary>
        /// <param name="pluginClasses">The plugin classes.</param>
        /// <param name="context">The context.</param>
        private void CreateInstances(ICollection<Type> pluginClasses, ContextT context)
        {
            foreach (Type pluginClass in pluginClasses)
            {
                // Abstract classes pass the interface filter, so they must be skipped here.
                // Activator would throw on them.
                if (!pluginClass.IsAbstract)
                {
                    PluginT plugin = CreateInstance(pluginClass);
                    if (plugin != null)
                    {
                        // Initialize runs before the plugin is added, so an exception from
                        // Initialize keeps that plugin out of the list and stops the rest of this
                        // batch.
                        plugin.Initialize(context);
                        m_plugins.Add(plugin);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the instance from specified plugin class.
        /// </summary>
        /// <param name="pluginClass">The plugin class.</param>
        /// <returns>an instance of plugin class, null if the creation failed</returns>
        protected virtual PluginT CreateInstance(Type pluginClass)
        {
            // ----------------------------------------------------------------------
            // Create the actual instance of the plugin
            // ----------------------------------------------------------------------
            PluginT plugin = Activator.CreateInstance(pluginClass) as PluginT;
            // A null result means the class implements IPlugin but is not a PluginT, because the
            // "as" cast fails. It is skipped, not thrown. A class with no public parameterless
            // constructor still throws from Activator and stops the loop.
            if (plugin == null)
            {
                Trace.Error("Failed to create plugin of type \"{0}\" as \"{1}\"", 
                            pluginClass.FullName, typeof(PluginT).FullName);
            }
            else
            {
                // Only assemblies that produced at least one plugin are recorded. Load(Assembly)
                // reads this list to skip repeats.
                if (!m_loadedAssemblies.Contains(pluginClass.Assembly.FullName))
                {
                    m_loadedAssemblies.Add(pluginClass.Assembly.FullName);
                }
            }
            return plugin;
        }

        /// <summary>
        /// Determine whether the assembly is loaded in the AppDomain.
        /// </summary>
        /// <param name="asm">The assembly.</param>
        /// <returns>
        /// 	<c>true</c> if the specified assembly is loaded in the domain; otherwise, <c>false</c>.
        /// </returns>
        public bool IsLoaded(Assembly asm)
        {
            bool ret = false;
            foreach (Assembly currentAssembles in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Matches on CodeBase, the file location, not on identity. The same assembly
                // loaded from two paths counts as two.
                if (currentAssembles.CodeBase == asm.CodeBase)
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Gets the plugin types from the specified assembly
        /// </summary>
        /// <param name="asm">The assembly.</param>
        /// <returns>list of plugin types</returns>
        private List<Type> GetPluginType(Assembly asm)
        {
            return GetClassesByInterface(asm, typeof(IPlugin));
        }

        /// <summary>
        /// Gets the type of the plugin from specified directory
        /// </summary>
        /// <param name="dirInfo">The dir info.</param>
        /// <returns>list of type from the specified directory</returns>
        private List<Type> GetPluginType(DirectoryInfo dirInfo)
        {
            // Only the top folder is searched, and only *.dll files. Subfolders are ignored.
            FileInfo[] assemblies = dirInfo.GetFiles("*.dll");
            List<Type> plugins = new List<Type>();

            foreach (FileInfo assemblyFile in assemblies)
            {
                try
                {
                    // LoadFile loads by exact path with no probing, so the same file can end up
                    // loaded more than once beside a copy found by the normal binder.
                    Assembly asm = Assembly.LoadFile(assemblyFile.FullName);
                    // One bad file is traced and skipped. Other exception types, such as security
                    // errors, are not caught and stop the whole scan.
                    plugins.AddRange(GetPluginType(asm).ToArray());
                }
                catch (ArgumentNullException e)
                {
                    Trace.Error(String.Format("Failed to load assembly {0}", assemblyFile.FullName), e);
                }
                catch (FileLoadException e)
                {
                    Trace.Error(String.Format("Failed to load assembly {0}", assemblyFile.FullName), e);
                }
                catch (FileNotFoundException e)
                {
                    Trace.Error(String.Format("Failed to load assembly {0}", assemblyFile.FullName), e);
                }
                catch (DirectoryNotFoundException e)
                {
                    Trace.Error(String.Format("Failed to load assembly {0}", assemblyFile.FullName), e);
                }
                catch (BadImageFormatException e)
                {
                    Trace.Error(String.Format("Failed to load assembly {0}", assemblyFile.FullName), e);
                }
            }
            return plugins;
        }

        /// <summary>
        /// Gets the classes by interface in specified assembly
        /// </summary>
        /// <param name="asm">The assembly.</param>
        /// <param name="interfaceType">Type of the interface.</param>
        /// <returns>list of classe that implemented specified type</returns>
        private List<Type> GetClassesByInterface(Assembly asm, Type interfaceType)
        {
            List<Type> types = new List<Type>();
            
            try
            {
                // Only public top-level classes qualify, because IsPublic is false for nested
                // types.
                foreach (Type type in asm.GetTypes())
                {
                    // The interface is matched by short name only, so any interface called IPlugin
                    // in any namespace matches. The real PluginT check happens later, at the cast
                    // in CreateInstance.
                    if (type.IsClass == true && type.IsPublic
                        && type.GetInterface(interfaceType.Name) != null)
                    {
                        types.Add(type);
                    }
                }
            }
            catch (TypeLoadException e)
            {
                Trace.Error(String.Format("Failed to load type from assembly {0}", asm.FullName), e);

                // -----------------------------------------------------------
                //  Warning: If failed to load one of the plugin, it will
                //  cause all plugin failed to load
                // -----------------------------------------------------------
                types.Clear();
            }
            catch (ReflectionTypeLoadException e)
            {
                // ------------------------------------------------------------
                //  Warning: If failed to load class from one of the plugin, 
                //  it will cause all plugins failed to load
                // ------------------------------------------------------------
                types.Clear();

                Trace.Error(String.Format("Plugin Loader failed to load type from assembly {0}", asm.FullName), e);
                // The inner loader exceptions hold the actual cause, such as a missing dependency.
                // The outer message does not say which type failed.
                foreach (Exception typeEx in e.LoaderExceptions)
                {
                    Trace.Error("Plugin Loader: LoaderException", typeEx);
                }
            }

            return types;
        }
    }
}
