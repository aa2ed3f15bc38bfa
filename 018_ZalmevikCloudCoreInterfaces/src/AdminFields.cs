/*
 * Numbered field keys that describe an administrative account record, from 0 to 8 without gaps.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public enum AdminFields
    {
        PVID = 0,
        Status = 1,
        Domain = 2,
        DomainID = 3,
        User = 4,
        UserID = 5,
        Name = 6,
        FullyQualifiedName = 7,
        AdministrativeAccount = 8
    }
}
