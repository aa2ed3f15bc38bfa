using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Finds the concrete classes that implement (or derive from) T: in the plug-in assemblies of
    /// the given directories, in the given assemblies, or, with neither, in every assembly the
    /// AppDomain has loaded (so controllers of plug-ins loaded earlier are found too).
    /// </summary>
    public class PluginFactory<T> where T : class
    {
        private static readonly ILogger s_logger = CoreLogger.GetLogger("PluginFactory");

        private readonly Func<IEnumerable<Assembly>> m_assemblies;
        private readonly Lazy<IList<Type>> m_cachedTypes;
        private readonly Lazy<IList<T>> m_cachedInstances;

        public PluginFactory()
            : this(() => AppDomain.CurrentDomain.GetAssemblies())
        {
        }

        public PluginFactory(IEnumerable<string> pluginDirectories)
            : this(() => LoadDirectories(pluginDirectories.ToList()))
        {
        }

        public PluginFactory(IEnumerable<Assembly> assemblies)
            : this(() => assemblies)
        {
        }

        private PluginFactory(Func<IEnumerable<Assembly>> assemblies)
        {
            m_assemblies = assemblies;
            m_cachedTypes = new Lazy<IList<Type>>(() => Types);
            m_cachedInstances = new Lazy<IList<T>>(() => Instances);
        }

        /// <summary>
        /// The plug-in types, found anew on each call.
        /// </summary>
        public IList<Type> Types
        {
            get
            {
                var types = new List<Type>();
                foreach (Assembly assembly in m_assemblies().Distinct())
                {
                    foreach (Type type in GetLoadableTypes(assembly))
                    {
                        try
                        {
                            if (type.IsClass && !type.IsAbstract && typeof(T).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null && !types.Contains(type))
                                types.Add(type);
                        }
                        catch (TypeLoadException ex)
                        {
                            // A type whose fields need an assembly this runtime lacks is passed over.
                            s_logger.DebugFormat("Skipping type {0}: {1}", type.FullName, ex.Message);
                        }
                    }
                }
                return types;
            }
        }

        /// <summary>
        /// The plug-in types, found once.
        /// </summary>
        public IList<Type> CachedTypes => m_cachedTypes.Value;

        /// <summary>
        /// One new instance of each plug-in type; a type whose constructor throws is logged and skipped.
        /// </summary>
        public IList<T> Instances
        {
            get
            {
                var instances = new List<T>();
                foreach (Type type in CachedTypes)
                {
                    try
                    {
                        instances.Add((T)Activator.CreateInstance(type));
                    }
                    catch (Exception ex)
                    {
                        s_logger.ErrorFormat("Unable to create plugin {0}: {1}", type.FullName, ex);
                    }
                }
                return instances;
            }
        }

        /// <summary>
        /// The instances, created once.
        /// </summary>
        public IList<T> CachedInstances => m_cachedInstances.Value;

        private static IEnumerable<Assembly> LoadDirectories(IList<string> directories)
        {
            var assemblies = new List<Assembly>();
            foreach (string directory in directories.Where(Directory.Exists))
            {
                foreach (string file in Directory.GetFiles(directory, "*.dll"))
                {
                    try
                    {
                        assemblies.Add(Assembly.LoadFrom(file));
                    }
                    catch (Exception ex)
                    {
                        // Native DLLs and other non-assemblies in the folder are passed over.
                        s_logger.DebugFormat("Skipping {0}: {1}", file, ex.Message);
                    }
                }
            }
            return assemblies;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                s_logger.WarnFormat("Some types of {0} could not be loaded: {1}", assembly.FullName, ex.LoaderExceptions.FirstOrDefault());
                return ex.Types.Where(t => t != null);
            }
            catch (Exception ex)
            {
                s_logger.WarnFormat("Types of {0} could not be read: {1}", assembly.FullName, ex.Message);
                return Enumerable.Empty<Type>();
            }
        }
    }
}
