/*
 * Search depth: Base is 0, OneLevel is 1, Subtree is 2, and WholeSubtree shares Subtree's value.
 */
namespace Zalmevik.Garratia.DirectoryServices
{
    public enum SearchScope
    {
        Base = 0,
        OneLevel,
        Subtree,
        WholeSubtree = Subtree
    }
}
