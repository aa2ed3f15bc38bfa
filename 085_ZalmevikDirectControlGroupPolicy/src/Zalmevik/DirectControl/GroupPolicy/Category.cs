/*
 * A tree node for policy categories. Each node holds child categories keyed by title and a list of
 * policies kept sorted by SortIndex and then by Title. The loader builds a path by calling
 * AddSubCategory once per title from the root, then calls AddPolicy on the last node. AddPolicy
 * drops a policy whose non-empty id or whose exact title is already present. A reload calls
 * ClearPolicy, which empties policies but keeps the nodes, and then RemoveEmptySubCategroies,
 * which prunes the branches left without policies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy
{
    /// <summary>
    /// Contains sub-categories and policies.
    /// </summary>
    public class Category : IComparable
    {
        private string m_title;
        /// <summary>
        /// Children are keyed by title, so two paths that share a title share one child node.
        /// </summary>
        private Dictionary<string, Category> m_categoryTable = new Dictionary<string, Category>();
        private List<IPolicy> m_policies = new List<IPolicy>();
        /// <summary>
        /// Runs parallel to m_policies and is used only for the duplicate check; template policies
        /// add null or empty ids here.
        /// </summary>
        private List<string> m_policyIds = new List<string>();

        internal Category(string title)
        {
            m_title = title;
        }

        /// <summary>
        /// Category name.
        /// </summary>
        public string Title
        {
            get
            {
                return m_title;
            }
        }

        public Dictionary<string, Category> SubCategories
        {
            get
            {
                return m_categoryTable;
            }
        }

        public List<IPolicy> Policies
        {
            get
            {
                return m_policies;
            }
        }

        /// <summary>
        /// Gives back the existing child for a repeated title, so paths A/B and A/C build one A
        /// node with two children.
        /// </summary>
        internal Category AddSubCategory(string title)
        {
            // Sub-category already exsits.
            if (m_categoryTable.ContainsKey(title))
            {
                return m_categoryTable[title];
            }

            Category tempCategory = new Category(title);
            m_categoryTable.Add(title, tempCategory);

            return tempCategory;
        }

        internal void AddPolicy(IPolicy policy)
        {
            // Avoid duplicate policies.
            string policyId = policy.Id;

            // policies from templates don't have id.
            if (!string.IsNullOrEmpty(policyId) && m_policyIds.Contains(policyId))
            {
                return;
            }

            // check by title.
            if ( m_policies.Any(p => string.Equals(p.Title, policy.Title, StringComparison.CurrentCulture)) )
            {
                return;
            }

            m_policies.Add(policy);
            // The id is stored even when empty; the check above ignores empty ids, so they never
            // block a later policy.
            m_policyIds.Add(policyId);
            // The list is sorted again after every add, so it stays ordered after each call; nulls
            // would sort first.
            m_policies.Sort(delegate(IPolicy policy1, IPolicy policy2)
            {
                if (policy1 == null && policy2 != null)
                {
                    return -1;
                }
                if (policy1 != null && policy2 == null)
                {
                    return 1;
                }
                if (policy1 == policy2)
                {
                    return 0;
                }

                // Policies are ordered by SortIndex, and the title decides ties: with equal
                // SortIndex, "Alpha" comes before "Beta".
                int result = policy1.SortIndex.CompareTo(policy2.SortIndex);
                if (result == 0)
                {
                    result = policy1.Title.CompareTo(policy2.Title);
                }

                return result;
            });
        }

        /// <summary>
        /// Only policies are removed, recursively; the category nodes stay until
        /// RemoveEmptySubCategroies runs.
        /// </summary>
        internal void ClearPolicy()
        {
            m_policies.Clear();
            m_policyIds.Clear();
            foreach (Category category in m_categoryTable.Values)
            {
                category.ClearPolicy();
            }
        }

        internal void RemoveEmptySubCategroies()
        {
            // The values are copied first because removing from m_categoryTable while enumerating
            // its Values would throw InvalidOperationException.
            ArrayList categories = new ArrayList(m_categoryTable.Values);
            foreach (Category childCategory in categories)
            {
                // Children are pruned first, so a chain A→B with no policies loses B and then A in
                // one pass; the node the call starts on is never removed.
                childCategory.RemoveEmptySubCategroies();
                if (0 == childCategory.Policies.Count && 0 == childCategory.SubCategories.Count)
                {
                    m_categoryTable.Remove(childCategory.Title);
                }
            }
        }

        /// <summary>
        /// Categories are ordered by a culture-sensitive comparison of Title.
        /// </summary>
        public int CompareTo(object obj)
        {
            Category category = obj as Category;
            return this.Title.CompareTo(category.Title);
        }
    }

}
