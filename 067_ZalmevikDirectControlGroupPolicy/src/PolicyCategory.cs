using System;
using System.Collections.Generic;
using Zalmevik.DirectControl.Interface;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// Get policy categories for import. There could be duplicated categories from computer and user sections.
    /// </summary>
    public class PolicyCategory
    {
        /// <summary>
        /// Get the import categories of computer or user section.
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public static IEnumerable<PolicyCategory> GetImportCategories(
            GROUP_POLICY_OBJECT_SECTION_FLAGS section)
        {
            // Get the category types.
            List<CategoryType> types = new List<CategoryType>();
            // Several mappers can share one category, so each category is added only once, and
            // None is left out.
            Mappers mappers = new Mappers();
            foreach (Mapper mapper in mappers.GetMappers(section))
            {
                if (!types.Contains(mapper.Category) && mapper.Category != CategoryType.None)
                {
                    types.Add(mapper.Category);
                }
            }

            // Create the category list.
            List<PolicyCategory> categories = new List<PolicyCategory>();
            foreach (CategoryType type in types)
            {
                categories.Add(new PolicyCategory(type));
            }

            // Sorts the elements in the entire list.
            categories.Sort(ComparePolicyCategory);

            return categories;
        }

        private static int ComparePolicyCategory(PolicyCategory category1, PolicyCategory category2)
        {
            // Culture-sensitive comparison on the display names; a null name would throw here.
            return category1.Name.CompareTo(category2.Name);
        }

        /// <summary>
        /// Get the category type.
        /// </summary>
        public CategoryType Type { get; private set; }

        /// <summary>
        /// Get the category name.
        /// </summary>
        public string Name { get; private set; }

        internal PolicyCategory(CategoryType type)
        {
            Type = type;

            // Any category type not listed below keeps an empty name.
            string name = string.Empty;

            switch (type)
            {
                case CategoryType.Certificates:
                    name = Strings.Get("CategoryCertificates");
                    break;
                case CategoryType.GroupPolicy:
                    name = Strings.Get("CategoryGroupPolicy");
                    break;
                case CategoryType.InteractiveLogon:
                    name = Strings.Get("CategoryInteractiveLogon");
                    break;
                case CategoryType.Password:
                    name = Strings.Get("CategoryPassword");
                    break;
                case CategoryType.NetworkAndCache:
                    name = Strings.Get("CategoryNetworkAndCache");
                    break;
                case CategoryType.IpSec:
                    name = Strings.Get("CategoryIpsec");
                    break;
            }

            Name = name;
        }
    }
}
