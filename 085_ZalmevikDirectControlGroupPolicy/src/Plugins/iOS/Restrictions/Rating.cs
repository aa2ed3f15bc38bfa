/*
 * Defines the iOS rating restriction under the restriction key. A region choice is stored in
 * ratingRegion, and three allowed-rating choices in ratingMovies, ratingTVShows and ratingApps.
 * GetPropertyPages builds an editing page around PluginRatingPanel, fed by GetContext, plus an
 * explain page. WritePolicyTemplate describes the same four values as selection parts of a policy
 * template. The regions and rating lists come from static members of PluginRatingPanel, so the
 * editor and the template draw on the same data.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class Rating : PolicyBase
    {
        const string ID = "{C548382E-B9D6-45BC-80C3-DC0B9FF015DB}";

        const string VALUE_NAME = "ratingRegion";
        const string VALUE_MOVIE = "ratingMovies";
        const string VALUE_TV = "ratingTVShows";
        const string VALUE_APPS = "ratingApps";

        public override string Id
        {
            get { return ID; }
        }
        public override string[] Category
        {
            get { return new string[] { Resources.POLICY_CATEGORY_IOS, Resources.POLICY_CATEGORY_RESTRICTIONS }; }
        }
        public override string Title
        {
            get { return Resx.GetString(() =>  Resources.POLICY_RESTRICTIONS_RATING_TITLE); }
        }
        public override string SmallIcon
        {
            get { return RestrictionsSettings_16x16;  }
        }

        public override string LargeIcon
        {
            get { return RestrictionsSettings_32x32; }
        }
        public override string KeyName
        {
            get { return KEY_NAME_RESTRICTION; }
        }

        /// <summary>
        /// Builds a new list on each call. The policy page gets Title, SmallIcon, GetContext as a
        /// delegate and a new panel; the explain page gets the localized explain text.
        /// </summary>
        public override IList GetPropertyPages()
        {
            return new List<API.PropertyPage>
            {
                new PluginPolicyPage(Title, SmallIcon, GetContext, new PluginRatingPanel(), this),
                new PluginExplainPage(Resx.GetString(() =>  Resources.POLICY_RESTRICTIONS_RATING_EXPLAIN))
            };
        }

        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            // ratingRegion is passed as the main value name and the other three as extra names;
            // these are the same value names the template writes.
            return new StringPolicyContext(regKey, VALUE_NAME, new[]
            {
                VALUE_MOVIE,
                VALUE_TV,
                VALUE_APPS
            });
        }

        public override string HelpPage
        {
            get { return DirectControl.Util.HelpPage.GP_RATING; }
        }

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // Each MovieRatings entry holds key and label pairs, which are flattened and grouped
            // by key; distinct labels are then joined with "/". A key labelled A in one region and
            // B in another becomes "A/B", while the same label twice stays "A". Aggregate has no
            // seed, but every group has at least one element, so it does not throw.
            var movieRatings = PluginRatingPanel.MovieRatings.SelectMany(p => p.Value).GroupBy(p => p.Key).Select(p => new KeyValuePair<string, string>(p.Key, p.Select(v => v.Value).Distinct().Aggregate((a, b) => a + "/" + b))).ToDictionary(p => p.Key, v => v.Value);
            // Same merge applied to the TV ratings.
            var tvRatings = PluginRatingPanel.TVRatings.SelectMany(p => p.Value).GroupBy(p => p.Key).Select(p => new KeyValuePair<string, string>(p.Key, p.Select(v => v.Value).Distinct().Aggregate((a, b) => a + "/" + b))).ToDictionary(p => p.Key, v => v.Value);

            // The explain text comes straight from Resources here, while the explain page uses
            // Resx.GetString. The parts are added in the order region, movies, TV, apps.
            writer.AddPolicy(Category, Title, KeyName, Resources.POLICY_RESTRICTIONS_RATING_EXPLAIN)
                .AddSelectionPart(Resources.POLICY_RESTUCTIONS_RATING_REGION, VALUE_NAME, PluginRatingPanel.Regions)
                .AddSelectionPart(Resources.POLICY_RESTUCTIONS_RATING_ALLOWD_MOVIES, VALUE_MOVIE, movieRatings)
                .AddSelectionPart(Resources.POLICY_RESTUCTIONS_RATING_ALLOWD_TV_SHOWS, VALUE_TV, tvRatings)
                .AddSelectionPart(Resources.POLICY_RESTUCTIONS_RATING_ALLOWD_Apps, VALUE_APPS, PluginRatingPanel.AppRatings);
        }
    }
}
