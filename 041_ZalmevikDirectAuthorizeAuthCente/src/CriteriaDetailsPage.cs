using Zalmevik.Garratia.Windows.PropertyPage;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    /// <summary>
    /// The file properties an application match criterion compares (only those it uses).
    /// </summary>
    internal class CriteriaDetailsPage : PropertyPage
    {
        public CriteriaDetailsPage(CriteriaModel model)
            : base("Details")
        {
            var layout = PropertyRows.CreateLayout(this);
            PropertyRows.Add(layout, "Company name:", model["CompanyName"]);
            PropertyRows.Add(layout, "File description:", model["FileDescription"]);
            PropertyRows.Add(layout, "File version:", model["FileVersion"]);
            PropertyRows.Add(layout, "Product name:", model["ProductName"]);
            PropertyRows.Add(layout, "Product version:", model["ProductVersion"]);
            PropertyRows.Add(layout, "File hash:", model["FileHash"]);
            PropertyRows.Add(layout, "File owner:", model["FileOwner"]);
            PropertyRows.Add(layout, "Publisher:", model["Publisher"]);
            PropertyRows.Add(layout, "Serial number:", model["SerialNumber"]);
            PropertyRows.Add(layout, "Requires administrator:", model["RequireAdministrator"]);
        }
    }
}
