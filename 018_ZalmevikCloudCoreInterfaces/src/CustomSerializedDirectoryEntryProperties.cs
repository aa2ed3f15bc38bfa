/*
 * Publishes two fixed string values through static read-only fields so other code shares one
 * spelling.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public static class CustomSerializedDirectoryEntryProperties
    {
        public static readonly string GroupObjectGuids = "_groups";
        public static readonly string GroupMembershipCompleteCustomProperty = "__zalmevik_custom_prop_ad_proxy_group_membership_complete__";
    }
}
