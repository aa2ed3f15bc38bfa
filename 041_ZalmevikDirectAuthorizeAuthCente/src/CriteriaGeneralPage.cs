using Zalmevik.Garratia.Windows.PropertyPage;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    /// <summary>
    /// General properties of an application match criterion: the file and its arguments.
    /// </summary>
    internal class CriteriaGeneralPage : PropertyPage
    {
        public CriteriaGeneralPage(CriteriaModel model)
            : base("General")
        {
            var layout = PropertyRows.CreateLayout(this);
            PropertyRows.Add(layout, "Description:", model.Description);
            PropertyRows.Add(layout, "File type:", model.FileType);
            PropertyRows.Add(layout, "File name:", model["File"]);
            PropertyRows.Add(layout, "Path:", model["Paths"]);
            PropertyRows.Add(layout, "Arguments:", model["Arguments"]);
            PropertyRows.Add(layout, "Match case:", model["MatchCase"]);
            PropertyRows.Add(layout, "Match whole string:", model["MatchWholeString"]);
        }
    }
}
