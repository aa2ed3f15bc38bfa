using Zalmevik.Garratia.Windows.PropertyPage;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    /// <summary>
    /// General properties of a role definition right.
    /// </summary>
    internal class RightGeneralPage : PropertyPage
    {
        public RightGeneralPage(RightModel model)
            : base("General")
        {
            var layout = PropertyRows.CreateLayout(this);
            PropertyRows.Add(layout, "Name:", model.Name);
            PropertyRows.Add(layout, "Type:", model.RightType);
            PropertyRows.Add(layout, "Description:", model.Description);
            PropertyRows.Add(layout, "Priority:", model.Priority);
            if (model.ShowApplication)
            {
                PropertyRows.Add(layout, "Application:", model.Application);
                PropertyRows.Add(layout, "Path:", model.Paths);
                PropertyRows.Add(layout, "Arguments:", model.Arguments);
                PropertyRows.Add(layout, "Match case:", model.MatchCase);
            }
        }
    }
}
