using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Discovers available plug-ins for Find Target Members using Reflection and publishes an
    /// application programming interface (API) to accommodate plug-ins.
    /// </summary>
    public class Plugins
    {
        /// <summary>
        /// Keyword lookups use InvariantCultureIgnoreCase, so "ShellUI" and "shellui" resolve to
        /// the same target type.
        /// </summary>
        private Dictionary<string, Type> g_targetTypes;
        /// <summary>
        /// Maps the numeric target kind to its type: 2 is UnixAudit and 1 is WindowsAudit.
        /// </summary>
        private Dictionary<int, Type> g_targetTypesByInt;
        /// <summary>
        /// Keyed by target type, then by keyword; the inner dictionaries ignore case.
        /// </summary>
        private Dictionary<Type, Dictionary<string, Type>> g_groupFactories;
        private Dictionary<Type, Dictionary<string, Type>> g_predicateFactories;

        /// <summary>
        /// Order keys use the default comparer, so they are case-sensitive, unlike the target
        /// keywords.
        /// </summary>
        private Dictionary<string, Order> g_orderFactories;

        public Plugins()
        {
            // All lookups are filled here, so every public method can assume the dictionaries are
            // non-null.
            this.RefreshTypes();
        }

        /// <summary>
        /// Discovers available plugins for Find Targets using Reflection. This method allows the reexamination 
        /// of plug-in assemblies without creating a new instance of the Plugins class.
        /// </summary>
        public void RefreshTypes()
        {
            // Populate the target type dictionary.
            if (g_targetTypes == null)
            {
                // The dictionaries are cleared and reused rather than replaced, so callers holding
                // Keys collections see the refreshed contents.
                g_targetTypes = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);
            }
            else
            {
                g_targetTypes.Clear();
            }
            // Only these two target keywords are registered; attributes do not add target types.
            g_targetTypes["shellui"] = typeof(TargetTypes.UnixAudit);
            g_targetTypes["wingui"] = typeof(TargetTypes.WindowsAudit);

            if (g_targetTypesByInt == null)
            {
                g_targetTypesByInt = new Dictionary<int, Type>();
            }
            else
            {
                g_targetTypesByInt.Clear();
            }
            g_targetTypesByInt[2] = typeof(TargetTypes.UnixAudit);
            g_targetTypesByInt[1] = typeof(TargetTypes.WindowsAudit);

            // Populate the group and predicate factories dictionary.
            if (g_groupFactories == null)
            {
                g_groupFactories = new Dictionary<Type, Dictionary<string, Type>>();
            }
            else
            {
                g_groupFactories.Clear();
            }
            if (g_predicateFactories == null)
            {
                g_predicateFactories = new Dictionary<Type, Dictionary<string, Type>>();
            }
            else
            {
                g_predicateFactories.Clear();
            }
            // Only the executing assembly is scanned, so factories in other assemblies are never
            // registered.
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            foreach (Type type in executingAssembly.GetTypes())
            {
                // Check for a type that factories groups for a TargetType.
                GroupKeywordAttribute groupKeywordAttribute = Attribute.GetCustomAttribute(type, typeof(GroupKeywordAttribute)) as GroupKeywordAttribute;
                if (groupKeywordAttribute != null)
                {
                    // A type with the attribute that does not derive from GroupFactory is silently
                    // skipped.
                    if (type.IsSubclassOf(typeof(GroupFactory)))
                    {
                        Dictionary<string, Type> groupFactories;
                        // The attribute's Target is the type key that GetGroupFactoryKeys and
                        // CreateGroupFactory later look up.
                        if (!g_groupFactories.TryGetValue(groupKeywordAttribute.Target, out groupFactories))
                        {
                            groupFactories = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);
                            // Add the new group factory by target type.
                            g_groupFactories[groupKeywordAttribute.Target] = groupFactories;
                        }
                        // Add the group factory by keyword for the current target type.
                        groupFactories[groupKeywordAttribute.Keyword] = type;
                    }
                }

                // Check for a type that factories predicates for a TargetType.
                PredicateKeywordAttribute predicateKeywordAttribute = Attribute.GetCustomAttribute(type, typeof(PredicateKeywordAttribute)) as PredicateKeywordAttribute;
                if (predicateKeywordAttribute != null)
                {
                    // As with groups, a type carrying the attribute but not deriving from
                    // PredicateFactory is ignored.
                    if (type.IsSubclassOf(typeof(PredicateFactory)))
                    {
                        Dictionary<string, Type> predicateFactories;
                        if (!g_predicateFactories.TryGetValue(predicateKeywordAttribute.Target, out predicateFactories))
                        {
                            predicateFactories = new Dictionary<string, Type>(StringComparer.InvariantCultureIgnoreCase);
                            // Add the new predicate factory by target type.
                            g_predicateFactories[predicateKeywordAttribute.Target] = predicateFactories;
                        }
                        // Add the predicate factory by keyword for the current target type.
                        predicateFactories[predicateKeywordAttribute.Keyword] = type;
                    }
                }
            }

            // Populate the result ordering dictionary.
            if (g_orderFactories == null)
            {
                // Add rather than indexer is safe here only because the dictionary was just
                // cleared; a duplicate key would throw.
                g_orderFactories = new Dictionary<string, Order>();
            }
            else
            {
                g_orderFactories.Clear();
            }
            // Each order pairs a keyword with a session column and the TargetType used for
            // sorting.
            g_orderFactories.Add("user", new Order("user", Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.UserName, TargetType.User));
            g_orderFactories.Add("machine", new Order("machine", Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.MachineName, TargetType.Machine));
            g_orderFactories.Add("time", new Order("time", Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.StartTime, TargetType.StartTime));
            g_orderFactories.Add("auditstore", new Order("auditstore", Zalmevik.DirectAudit.GatewayDatabase.Tables.Session.AuditStoreName, TargetType.AuditStore));
        }

        /// <summary>
        /// Gets the collection of target type keywords.
        /// </summary>
        /// <returns>Collection of target type keywords.</returns>
        public ICollection<string> GetTargetTypeKeys()
        {
            return g_targetTypes.Keys;
        }

        /// <summary>
        /// Gets the collection of group factory keywords for a given target type.
        /// </summary>
        /// <param name="type">Type of target type.</param>
        /// <returns>Collection of group factory keywords.</returns>
        public ICollection<string> GetGroupFactoryKeys(TargetType type)
        {
            List<string> groupFactoryKeywords = new List<string>();
            Dictionary<string, System.Type> groupFactories;
            // Lookup is by the runtime type of the instance, so a subclass of a registered target
            // type finds no keywords and gets an empty list.
            if (g_groupFactories.TryGetValue(type.GetType(), out groupFactories))
            {
                groupFactoryKeywords.AddRange(groupFactories.Keys);
            }
            return groupFactoryKeywords;
        }

        /// <summary>
        /// Gets the collection of predicate factory keywords for a given target type.
        /// </summary>
        /// <param name="type">Type of target type.</param>
        /// <returns>Collection of predicate factory keywords.</returns>
        public ICollection<string> GetPredicateFactoryKeys(TargetType type)
        {
            List<string> predicateFactoryKeywords = new List<string>();
            Dictionary<string, System.Type> predicateFactories;
            if (g_predicateFactories.TryGetValue(type.GetType(), out predicateFactories))
            {
                predicateFactoryKeywords.AddRange(predicateFactories.Keys);
            }
            return predicateFactoryKeywords;
        }

        /// <summary>
        /// Gets the collection of result ordering keywords
        /// </summary>
        /// <returns>Collection of result ordering keywords.</returns>
        public ICollection<string> GetOrderByKeys()
        {
            // Returns the live key collection, which changes if RefreshTypes runs again.
            return g_orderFactories.Keys;
        }

        /// <summary>
        /// Instantiates a new target type by a given target type keyword.
        /// </summary>
        /// <param name="targetTypeKeyword">The keyword of a target type.</param>
        /// <returns>The instance of a target type.</returns>
        public TargetType CreateTargetType(string targetTypeKeyword)
        {
            // The two built-in keywords are matched directly, so they work even if the dictionary
            // has been altered.
            if (string.Equals(targetTypeKeyword, "shellui", StringComparison.OrdinalIgnoreCase))
            {
                return new TargetTypes.UnixAudit();
            }
            else
            {
                if (string.Equals(targetTypeKeyword, "wingui", StringComparison.OrdinalIgnoreCase))
                {
                    return new TargetTypes.WindowsAudit();
                }
                else
                {
                    TargetType result = null;
                    // A null keyword would throw here from the dictionary; an unknown keyword
                    // yields null.
                    if (g_targetTypes.ContainsKey(targetTypeKeyword))
                    {
                        Type targetTypeFactory = g_targetTypes[targetTypeKeyword];
                        // Only a public parameterless constructor is used; without one the result
                        // stays null.
                        ConstructorInfo ctor = targetTypeFactory.GetConstructor(new Type[] { });
                        if (ctor != null)
                        {
                            result = ctor.Invoke(new object[] { }) as TargetType;
                        }
                    }
                    return result;
                }
            }
        }

        /// <summary>
        /// Instantiates a new group factory by a given target type keyword and group factory keyword.
        /// </summary>
        /// <param name="targetTypeKeyword">The keyword of a target type.</param>
        /// <param name="groupFactoryKey">The keyword of a group factory.</param>
        /// <returns>The instance of a group factory.</returns>
        public GroupFactory CreateGroupFactory(string targetTypeKeyword, string groupFactoryKey)
        {
            GroupFactory result = null;
            Type targetType;
            Dictionary<string, Type> groupFactories;
            Type groupFactory;
            // Each of the three lookups must succeed; an unknown target, a target with no groups,
            // or an unknown keyword all return null.
            if (g_targetTypes.TryGetValue(targetTypeKeyword, out targetType) &&
                g_groupFactories.TryGetValue(targetType, out groupFactories) &&
                groupFactories.TryGetValue(groupFactoryKey, out groupFactory)
                )
            {
                ConstructorInfo ctor = groupFactory.GetConstructor(new Type[] { });
                if (ctor != null)
                {
                    // The 'as' cast gives null when the registered type is not a GroupFactory.
                    result = ctor.Invoke(new object[] { }) as GroupFactory;
                }
            }
            return result;
        }

        /// <summary>
        /// Instantiates a new predicate factory by a given target type keyword and predicate factory keyword.
        /// </summary>
        /// <param name="targetTypeKeyword">The keyword of a target type.</param>
        /// <param name="predicateFactoryKey">The keyword of a predicate factory.</param>
        /// <returns>The instance of a predicate factory.</returns>
        public PredicateFactory CreatePredicateFactory(string targetTypeKeyword, string predicateFactoryKey)
        {
            // Defaults to session columns rather than event columns.
            return this.CreatePredicateFactory(targetTypeKeyword, predicateFactoryKey, false);
        }

        /// <summary>
        /// Instantiates a new predicate factory by a given target type keyword and predicate factory keyword.
        /// </summary>
        /// <param name="targetTypeKeyword">The keyword of a target type.</param>
        /// <param name="predicateFactoryKey">The keyword of a predicate factory.</param>
        /// <param name="isAuditEvent">Flag that tells us if the search is for event columns (true) or session (false).</param>
        /// <returns>The instance of a predicate factory.</returns>
        public PredicateFactory CreatePredicateFactory(string targetTypeKeyword, string predicateFactoryKey, bool isAuditEvent)
        {
            PredicateFactory result = null;
            Type targetType;
            Dictionary<string, Type> predicateFactories;
            if (g_targetTypes.TryGetValue(targetTypeKeyword, out targetType) &&
                g_predicateFactories.TryGetValue(targetType, out predicateFactories))
            {
                Type predicateFactory;
                // For events the keyword must first resolve for sessions, then the
                // "event"-prefixed variant is used. For example, "user" becomes "eventuser".
                if (isAuditEvent)
                {
                    // first check if the name is valid for Sessions
                    if (predicateFactories.TryGetValue(predicateFactoryKey, out predicateFactory))
                    {
                        ConstructorInfo ctor = predicateFactory.GetConstructor(new Type[] { });
                        if (ctor != null)
                        {
                            result = ctor.Invoke(new object[] { }) as PredicateFactory;
                        }
                    }
                    // A session factory that exists but cannot be constructed also counts as
                    // invalid and throws below.
                    if (result != null)
                    {
                        // if valid for sessions, then we find the version for events (prepended with "event")
                        result = null;
                        predicateFactoryKey = "event" + predicateFactoryKey;

                        if (predicateFactories.TryGetValue(predicateFactoryKey, out predicateFactory))
                        {
                            ConstructorInfo ctor = predicateFactory.GetConstructor(new Type[] { });
                            if (ctor != null)
                            {
                                result = ctor.Invoke(new object[] { }) as PredicateFactory;
                            }

                        }
                    }
                    else
                    {
                        // A field that is not a session property is being used with events
                        throw new AqlBadFormatException(new AqlBadFormatError[] { new AqlBadFormatError(0, "Invalid query criteria") });
                    }

                }
                else
                {
                    if (predicateFactories.TryGetValue(predicateFactoryKey, out predicateFactory))
                    {
                        ConstructorInfo ctor = predicateFactory.GetConstructor(new Type[] { });
                        if (ctor != null)
                        {
                            result = ctor.Invoke(new object[] { }) as PredicateFactory;
                        }
                    }
                }

            }
            return result;
        }

        /// <summary>
        /// Gets ordering by a given result ordering keyword.
        /// </summary>
        /// <param name="orderKeyword">The keyword of result ordering.</param>
        /// <returns>The ordering, or null if the keyword is unknown.</returns>
        public Order? GetOrder(string orderKeyword)
        {
            Order? result;
            result = null;
            Order order;
            // An unknown keyword gives null, so callers must check HasValue; a null keyword throws
            // from the dictionary.
            if (g_orderFactories.TryGetValue(orderKeyword, out order))
            {
                result = order;
            }
            return result;
        }
    }
}
