/*
 * Checks for and registers two GUID-identified entries in the adminPropertyPages attribute of the
 * "computer" and "user" display specifiers. These specifiers are found under CN=displaySpecifiers
 * in the forest configuration container. Each value has the form "index,{guid}". A new entry takes
 * the next free index, and a value is appended only when its GUID is absent. CheckIfExtended reads
 * with the current credentials and stops at the first entry lacking a GUID. Extend writes with the
 * supplied credentials and reports every failure as a DisplaySpecifierException.
 */
using Zalmevik.Garratia;
using Zalmevik.Cloud.Core.ProxyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// See: http://msdn.microsoft.com/en-us/library/ms675087(v=VS.85).aspx
    /// </summary>
    class DisplaySpecifier
    {
        /// <summary>
        /// These GUIDs are the values matched and appended in adminPropertyPages for computer and
        /// user specifiers respectively.
        /// </summary>
        private static readonly Guid COMPUTER_EXTENSION_GUID = new Guid("F79FD49B-5C9E-440F-BD54-ECD6FDBFB30A");
        private static readonly Guid USER_EXTENSION_GUID = new Guid("10A95C31-7D95-4902-B25D-FA356384341B");
        private const string ADMIN_PROPERTY_PAGES_ATTR = "adminPropertyPages";

        /// <summary>
        /// Called by ProxyService or ProxyUI to check if the extension is missing
        /// </summary>
        public static bool CheckIfExtended()
        {
            // Despite the method name, the result is true when at least one matching specifier
            // still lacks its GUID. FindNextExtensionIndex returns -1 only when the GUID is
            // already present.
            var needExtend = false;
            ActOnLocalizedEntry(new Dictionary<string, Action<DirectoryEntry>>
            {
                { "computer", de => needExtend |= FindNextExtensionIndex(de.Properties[ADMIN_PROPERTY_PAGES_ATTR], COMPUTER_EXTENSION_GUID) >= 0 },
                { "user", de => needExtend |= FindNextExtensionIndex(de.Properties[ADMIN_PROPERTY_PAGES_ATTR], USER_EXTENSION_GUID) >= 0 }
            }, terminateCondition: () => needExtend);
            return needExtend;
        }

        /// <summary>
        /// Called by Zalmevik joining programs
        /// </summary>
        public static void Extend(string username, string password)
        {
            try
            {

                ActOnLocalizedEntry(username, password, new Dictionary<string, Action<DirectoryEntry>>
                {
                    { "computer", de => ExtendAdminPropertyPages(de, COMPUTER_EXTENSION_GUID) },
                    { "user", de => ExtendAdminPropertyPages(de, USER_EXTENSION_GUID) }
                });
            }
            catch (Exception ex)
            {
                // A DisplaySpecifierException from ActOnLocalizedEntry passes through unchanged.
                // Any other failure is logged and wrapped, so callers see one exception type.
                if (ex is DisplaySpecifierException)
                    throw;
                Log.Warning("Failed modifying display specifier: {0}", ex);
                throw new DisplaySpecifierException(ex);
            }
        }

        /// <summary>
        /// Returns -1 as soon as any value carries the given GUID, otherwise the highest parsed
        /// index plus one. Values that are not strings or do not start with "int," are ignored. For
        /// example, "1,{A}" and "3,{B}" searched for C give 4, and an empty attribute gives 0.
        /// </summary>
        private static int FindNextExtensionIndex(IEnumerable values, Guid extension)
        {
            var next = -1;
            foreach (var value in values.OfType<string>())
            {
                var parts = value.Split(new[] { ',' }, 2);
                int index;
                if ((parts.Length >= 2) && int.TryParse(parts[0], out index))
                {
                    Guid g;
                    if (Guid.TryParse(parts[1], out g) && g.Equals(extension))
                    {
                        return -1;
                    }
                    next = Math.Max(next, index);
                }
            }
            return (next + 1);
        }
        private const string PROPERTY_NAME_POSTFIX = "-Display";

        /// <summary>Search description classes with handlers</summary>
        private static void ActOnLocalizedEntry(IDictionary<string, Action<DirectoryEntry>> handlers, Func<bool> terminateCondition = null)
        {
            ActOnLocalizedEntry(null, null, handlers, terminateCondition);
        }

        /// <summary>Search description classes with handlers</summary>
        private static void ActOnLocalizedEntry(string username, string password, IDictionary<string, Action<DirectoryEntry>> handlers, Func<bool> terminateCondition = null)
        {
            // Without handlers there is nothing to match, so the directory is not contacted.
            if ((handlers == null) || (!handlers.Any()))
                return;

            DirectoryEntry configEntry = null;
            DirectorySearcher searcher = null;
            SearchResultCollection results = null;
            var exceptions = new List<Exception>();
            try
            {
                // Create searcher
                var defaultNamingContext = ADHelper.GetCurrentForestConfigurationContainer();
                configEntry = defaultNamingContext != null ?
                    ADHelper.GetWriteableObjectByDN("CN=displaySpecifiers," + defaultNamingContext, username, password) : null;
                // A missing configuration context or displaySpecifiers container throws, and
                // Extend turns that into a DisplaySpecifierException.
                if (configEntry == null)
                {
                    Log.Warning("Failed to find displaySpecifiers container in current forest. NC: {0}", defaultNamingContext);
                    throw new InvalidOperationException();
                }
                searcher = ADUtility.GetDirectorySearcher(configEntry);

                // format: CN={name}-Display,CN=405,CN=DisplaySpecifiers,DC=***,DC=***
                // use CN to avoid searching its property
                var names = handlers.Keys.Select(c => string.Format("(CN={0}{1})", c, PROPERTY_NAME_POSTFIX));
                // One key gives "(CN=computer-Display)". Two give
                // "(|(CN=computer-Display)(CN=user-Display))", so a single search covers every
                // handler.
                if (names.Skip(1).Any())
                {
                    searcher.Filter = string.Format("(|{0})", names.Aggregate((a, b) => a + b));
                }
                else
                {
                    searcher.Filter = names.First();
                }

                // Search and invoke
                results = searcher.FindAll();
                foreach (SearchResult result in results)
                {
                    try
                    {
                        using (var resultEntry = result.GetDirectoryEntry())
                        {
                            // strip postfix
                            var name = (string)resultEntry.Properties["Name"].Value;
                            // Removes the eight-character "-Display" suffix: "user-Display"
                            // becomes "user". Names no longer than the suffix are skipped without
                            // calling a handler.
                            if (name.Length > PROPERTY_NAME_POSTFIX.Length)
                            {
                                name = name.Substring(0, name.Length - PROPERTY_NAME_POSTFIX.Length);

                                // Key matching is case-insensitive, so "Computer-Display" still
                                // reaches the "computer" handler.
                                var handler = handlers.Where(h => h.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault();
                                if (handler != null)
                                {
                                    handler(resultEntry);
                                }

                                // The condition is checked after the handler runs, so
                                // CheckIfExtended stops as soon as a handler has set needExtend.
                                if ((terminateCondition != null) && terminateCondition())
                                    break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing entry does not stop the loop. All collected errors are thrown
                        // together once the other entries have been processed.
                        Log.Warning("Error enumerating display specifiers: {0}: {1}", result.Path, ex);
                        exceptions.Add(ex);
                    }
                }

                if (exceptions.Any())
                {
                    throw new DisplaySpecifierException(exceptions);
                }
            }
            finally
            {
                // Disposal runs in reverse order of creation, even when the search or a handler
                // throws.
                if (results != null)
                {
                    results.Dispose();
                }
                if (searcher != null)
                {
                    searcher.Dispose();
                }
                if (configEntry != null)
                {
                    configEntry.Dispose();
                }
            }
        }

        /// <summary>Append an extension object to the prefix-suffix separated array</summary>
        private static void ExtendAdminPropertyPages(DirectoryEntry displaySpecifier, Guid extension)
        {
            // The whole attribute is read into a list, extended, and written back as an array, so
            // existing values and their order are kept.
            var values = displaySpecifier.Properties[ADMIN_PROPERTY_PAGES_ATTR].Cast<string>().ToList();

            var next = FindNextExtensionIndex(values, extension);
            if (next >= 0)
            {
                // ToString("B") wraps the GUID in braces, so next = 4 gives "4,{...}", matching
                // the form that FindNextExtensionIndex parses.
                var value = string.Format("{0},{1}", next, extension.ToString("B"));

                // commit and save
                values.Add(value);
                displaySpecifier.Properties[ADMIN_PROPERTY_PAGES_ATTR].Value = values.ToArray();
                // Nothing is written when the GUID is already present, so repeated Extend calls
                // leave the attribute unchanged.
                displaySpecifier.CommitChanges();
            }
        }
    }
}
