/*
 * Lists seven dialog kinds for finding users, groups or computers.
 */
namespace Zalmevik.DirectControl.GroupPolicy.API
{
    public enum DialogType
    {
        FindADUser,
        FindADGroup,
        FindUnixUser,
        FindUnixGroup,
        FindComputer,
        FindSamUser,
        FindSamGroup
    }
}
