/*
 * Lets a policy editor pick a rating region and, for that region, the movie, TV and app rating
 * levels, reading them from and writing them back to a PolicyContext. Static tables map region
 * codes and rating codes to localized labels, and each combo box holds Item objects that pair a
 * code with its label. Choosing a region rebuilds the movie and TV lists from that region's tables
 * and resets all three rating boxes to their final entry. Every selection change is passed to the
 * base class's OnChanged. LoadData selects the region before the ratings so that the ratings are
 * matched against the rebuilt lists, and ApplyData sends the selected codes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    /// <summary>
    /// UI to display movie, TV and app rating
    /// </summary>
    public partial class PluginRatingPanel : PluginEnablePanel
    {
        /// <summary>
        /// Available Region in combobox
        /// </summary>
        public static Dictionary<string, string> Regions
        {
            // Returns the shared static table itself, so its keys are exactly the region codes the
            // region box shows and that LoadData and ApplyData exchange with the policy context.
            get
            {
                return m_gRegions;
            }
        }

        /// <summary>
        /// Maps each region code to a localized label, in nine entries. Every key here must also be
        /// a key of m_gMovieRatings and m_gTVRatings, because Region_SelectedIndexChanged indexes
        /// both tables with the chosen key and the indexer throws KeyNotFoundException for a
        /// missing one. All nine keys currently appear in all three tables, and the constructor's
        /// default index 8 depends on this count.
        /// </summary>
        private static readonly Dictionary<string, string> m_gRegions = new Dictionary<string, string>
        {
            {"au", Properties.Resources.POLICY_RESTRUCTIONS_RATING_AU},
            {"ca", Properties.Resources.POLICY_RESTRUCTIONS_RATING_CA},
            {"fr", Properties.Resources.POLICY_RESTRUCTIONS_RATING_FR},
            {"de", Properties.Resources.POLICY_RESTRUCTIONS_RATING_DE},
            {"ie", Properties.Resources.POLICY_RESTRUCTIONS_RATING_IE},
            {"jp", Properties.Resources.POLICY_RESTRUCTIONS_RATING_JP},
            {"ng", Properties.Resources.POLICY_RESTRUCTIONS_RATING_NG},
            {"gb", Properties.Resources.POLICY_RESTRUCTIONS_RATING_GB},
            {"us", Properties.Resources.POLICY_RESTRUCTIONS_RATING_US},
        };

        /// <summary>
        /// App ratings options in combo box
        /// </summary>
        public static Dictionary<string, string> AppRatings
        {
            // Exposes the same table the constructor loads into m_apps. Unlike the movie and TV
            // tables it is not keyed by region, so the app list is filled once and never rebuilt.
            get
            {
                return m_gAppRatings;
            }
        }

        /// <summary>
        /// Holds the movie rating tables for each region. The outer key is a region code from
        /// m_gRegions, the inner key is a rating code kept as a string, and the inner value is the
        /// label shown. SelectItem matches codes by exact ordinal string comparison, so a stored
        /// "075" would not find the "75" entry. Every inner table starts with "0" and ends with
        /// "1000", and those two codes use the same labels in every region.
        /// </summary>
        private static readonly Dictionary<string, System.Collections.Generic.Dictionary<string, string>> m_gMovieRatings = new Dictionary<string, Dictionary<string, string>>
        {
            {
                "us", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_US_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_US_200},
                    {"300", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_US_300},
                    {"400", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_US_400},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_US_500},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_1000},
                }
            },
            {
                "au", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_AU_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_AU_200},
                    {"350", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_AU_350},
                    {"375", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_AU_375},
                    {"400", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_AU_400},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_1000},
                }
            },
            {
                "ca", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_CA_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_CA_200},
                    {"325", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_CA_325},
                    {"400", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_CA_400},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_CA_500},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_1000},
                }
            },
            {
                "de", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_0},
                    {"75", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_DE_75},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_DE_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_DE_200},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_DE_500},
                    {"600", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_DE_600},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_1000},
                }
            },
            {
                "fr", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_FR_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_FR_200},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_FR_500},
                    {"600", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_FR_600},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_1000},
                }
            },
            {
                "ie", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_IE_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_IE_200},
                    {"300", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_IE_300},
                    {"350", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_IE_350},
                    {"375", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_IE_375},
                    {"400", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_IE_400},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_1000},
                }
            },
            {
                "jp", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_JP_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_JP_200},
                    {"300", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_JP_300},
                    {"400", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_JP_400},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_1000},
                }
            },
            {
                "ng", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_NG_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_NG_200},
                    {"300", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_NG_300},
                    {"325", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_NG_325},
                    {"350", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_NG_350},
                    {"375", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_NG_375},
                    {"400", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_NG_400},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_NG_500},
                    {"600", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_NG_600},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_1000},
                }
            },
            {
                "gb", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_GB_100},
                    {"150", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_GB_150},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_GB_200},
                    {"300", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_GB_300},
                    {"325", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_GB_325},
                    {"350", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_GB_350},
                    {"400", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_GB_400},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_MV_RATING_1000},
                }
            }
        };

        /// <summary>
        /// Movie ratings options in combo box
        /// </summary>
        public static Dictionary<string, System.Collections.Generic.Dictionary<string, string>> MovieRatings
        {
            // Returns the shared nested table, whose inner keys are the movie codes ApplyData can
            // write.
            get
            {
                return m_gMovieRatings;
            }
        }

        /// <summary>
        /// Uses the same layout as the movie tables, but for TV. The code sets differ from region
        /// to region and from the movie set of the same region: gb has only "0", "500" and "1000"
        /// here, against nine movie codes. A movie code therefore cannot be assumed valid for TV.
        /// </summary>
        private static readonly Dictionary<string, System.Collections.Generic.Dictionary<string, string>> m_gTVRatings = new Dictionary<string, Dictionary<string, string>>
        {
            {
                "us", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_US_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_US_200},
                    {"300", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_US_300},
                    {"400", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_US_400},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_US_500},
                    {"600", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_US_600},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_1000},
                }
            },
            {
                "au", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_AU_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_AU_200},
                    {"300", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_AU_300},
                    {"400", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_AU_400},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_AU_500},
                    {"550", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_AU_550},
                    {"575", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_AU_575},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_1000},
                }
            },
            {
                "ca", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_CA_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_CA_200},
                    {"300", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_CA_300},
                    {"400", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_CA_400},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_CA_500},
                    {"600", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_CA_600},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_1000},
                }
            },
            {
                "de", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_0},
                    {"75", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_DE_75},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_DE_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_DE_200},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_DE_500},
                    {"600", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_DE_600},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_1000},
                }
            },
            {
                "fr", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_FR_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_FR_200},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_FR_500},
                    {"600", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_FR_600},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_1000},
                }
            },
            {
                "ie", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_0},
                    {"100", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_IE_100},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_IE_200},
                    {"400", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_IE_400},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_IE_500},
                    {"600", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_IE_600},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_1000},
                }
            },
            {
                "jp", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_0},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_JP_500},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_1000},
                }
            },
            {
                "ng", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_0},
                    {"200", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_NG_200},
                    {"400", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_NG_400},
                    {"600", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_NG_600},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_1000},
                }
            },
            {
                "gb", new Dictionary<string, string>
                {
                    {"0", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_0},
                    {"500", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_GB_500},
                    {"1000", Properties.Resources.POLICY_RESTRUCTIONS_TV_RATING_1000},
                }
            }
        };

        /// <summary>
        /// TV ratings options in combo box
        /// </summary>
        public static Dictionary<string, System.Collections.Generic.Dictionary<string, string>> TVRatings
        {
            // Returns the shared nested table, whose inner keys are the TV codes ApplyData can
            // write.
            get
            {
                return m_gTVRatings;
            }
        }

        /// <summary>
        /// Holds the app rating codes, which do not depend on region. "1000" is listed last here,
        /// and the last-item defaults pick the final entry in the order the dictionary enumerates.
        /// </summary>
        private static readonly Dictionary<string, string> m_gAppRatings =
            new Dictionary<string, string>
            {
                {"0", Properties.Resources.POLICY_RESTRUCTIONS_APP_RATING_0},
                {"100", Properties.Resources.POLICY_RESTRUCTIONS_APP_RATING_100},
                {"200", Properties.Resources.POLICY_RESTRUCTIONS_APP_RATING_200},
                {"300", Properties.Resources.POLICY_RESTRUCTIONS_APP_RATING_300},
                {"600", Properties.Resources.POLICY_RESTRUCTIONS_APP_RATING_600},
                {"1000", Properties.Resources.POLICY_RESTRUCTIONS_APP_RATING_1000},
            };

        /// <summary>
        /// Stores the designer widths, captured in the constructor before any resize. The region
        /// handler rebuilds the movie and TV lists with different labels each time and resizes from
        /// these fixed widths, not from the current Width, which may already reflect an earlier
        /// resize.
        /// </summary>
        private readonly int m_initMovieWidth;
        private readonly int m_initTvWidth;

        /// <summary>
        /// Init new data structure for UI display
        /// </summary>
        public PluginRatingPanel()
        {
            // Creates the controls and wires their SelectedIndexChanged handlers, so every later
            // SelectedIndex assignment in this constructor already raises events.
            this.InitializeComponent();

            // DisplayMember makes the box show each Item's Value label, while SelectedItem still
            // returns the whole Item with its Key. The width is read here, before the region
            // selection below first runs the handler that uses m_initMovieWidth.
            m_movies.DisplayMember = "Value";
            m_initMovieWidth = m_movies.Width;

            m_tv.DisplayMember = "Value";
            m_initTvWidth = m_tv.Width;

            m_apps.DisplayMember = "Value";
            // Apps must be filled before the region is selected, because the region handler sets
            // m_apps.SelectedIndex to its last index, and on an empty box that would be -1.
            // Selecting the last app item here also raises Value_Changed.
            m_apps.Items.AddRange((from i in m_gAppRatings select new Item { Key = i.Key, Value = i.Value }).ToArray());
            m_apps.SelectedIndex = m_apps.Items.Count - 1;
            ResizeComboBox(m_apps, m_apps.Width);

            m_region.DisplayMember = "Value";
            m_region.Items.AddRange((from i in m_gRegions select new Item { Key = i.Key, Value = i.Value }).ToArray());
            // Index 8 is the ninth and last region item in the dictionary's enumeration order.
            // This assignment fires Region_SelectedIndexChanged, which builds the movie and TV
            // lists for the first time; until then those two boxes are empty.
            m_region.SelectedIndex = 8;
            ResizeComboBox(m_region, m_region.Width);
        }

        /// <summary>
        /// Called when load setting's value and update in UI control.
        /// </summary>
        /// <param name="context">policy context by pluginCache</param>
        internal override void LoadData(PolicyContext context)
        {
            // All four values are read as strings and matched against Item keys. A null or unknown
            // value falls through to each box's default below.
            string region = context.GetValueAsString(PdConstants.ATTR_RESTRICTIONS_RATING_REGION);
            string movie = context.GetValueAsString(PdConstants.ATTR_RESTRICTIONS_RATING_MOVIES);
            string tv = context.GetValueAsString(PdConstants.ATTR_RESTRICTIONS_RATING_TV);
            string apps = context.GetValueAsString(PdConstants.ATTR_RESTRICTIONS_RATING_APPS);

            // The region must be selected first, because its change handler rebuilds the movie and
            // TV lists and resets all three rating boxes to their last item, which would overwrite
            // any rating set before it. For example, region "gb" with movie "150" selects gb,
            // rebuilds its nine movie codes, and then finds "150". Movie "600" is not among them,
            // so the last item is used instead. An unknown region falls back to index 0, not to
            // the constructor's index 8.
            SelectItem(m_region, region, () => m_region.SelectedIndex = 0);
            SelectItem(m_movies, movie, () => m_movies.SelectedIndex = m_movies.Items.Count - 1);
            SelectItem(m_tv, tv, () => m_tv.SelectedIndex = m_tv.Items.Count - 1);
            SelectItem(m_apps, apps, () => m_apps.SelectedIndex = m_apps.Items.Count - 1);
        }

        /// <summary>
        /// Called when apply setting and update updated setting's value to pluginCache
        /// </summary>
        /// <param name="context">policy context by pluginCache</param>
        internal override void ApplyData(PolicyContext context)
        {
            // Writes the four selected codes in the order region, movie, TV, apps. A box with no
            // selection contributes null through GetItemValue.
            context.SetEnabled(GetItemValue(m_region.SelectedItem), GetItemValue(m_movies.SelectedItem), GetItemValue(m_tv.SelectedItem),
                GetItemValue(m_apps.SelectedItem));
        }

        /// <summary>
        /// Forwards to the three-argument overload with a selector that casts each entry to Item
        /// and reads its Value label. Every entry in the box must therefore be an Item, or the cast
        /// throws; all items added in this class are.
        /// </summary>
        private static void ResizeComboBox(ComboBox comboBox, int initialWidth)
        {
            ResizeComboBox(comboBox, initialWidth, (v) => ((Item)v).Value);
        }

        /// <summary>
        /// Picks the item whose Key equals value by ordinal comparison. A value that is null or not
        /// a string becomes null through the as cast and matches no item, since every key here is
        /// non-null. When nothing matches, setDefault runs only if the box has items, so the region
        /// default of index 0 is never applied to an empty box, where it would throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static void SelectItem(ComboBox comboBox, object value, Action setDefault)
        {
            var item = comboBox.Items.OfType<Item>().Where(i => i.Key == value as string).FirstOrDefault();
            if (item != null)
            {
                // Assigning the instance taken from Items selects it. If it differs from the
                // current selection, the box raises SelectedIndexChanged, which for the region box
                // triggers the list rebuild.
                comboBox.SelectedItem = item;
            }
            else if (comboBox.Items.Count > 0)
            {
                setDefault();
            }
        }

        /// <summary>
        /// Returns the selected Key, or null when nothing is selected or the object is not an Item.
        /// </summary>
        private static string GetItemValue(object valueItem)
        {
            var item = valueItem as Item;

            return item != null ? item.Key : null;
        }

        /// <summary>
        /// Pairs a code (Key), which is written to the policy, with its label (Value), which is
        /// shown through DisplayMember. It has no equality override, so lookups compare keys
        /// explicitly.
        /// </summary>
        private class Item
        {
            public string Key { get; set; }

            public string Value { get; set; }
        }

        #region notify held some UI values have change.

        /// <summary>
        /// Event handle when region was change, then update movies and TV combo box
        /// </summary>
        private void Region_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when the selection is cleared. In that case the lists are left
            // as they are, but the change is still reported below.
            var item = m_region.SelectedItem as Item;
            if (item != null)
            {
                m_movies.Items.Clear();
                // The indexer throws KeyNotFoundException if the region key is missing from the
                // movie table. The last item becomes the selection, and setting it fires
                // Value_Changed on m_movies, so one region change may raise OnChanged several
                // times.
                m_movies.Items.AddRange((from i in m_gMovieRatings[item.Key] select new Item { Key = i.Key, Value = i.Value }).ToArray());
                m_movies.SelectedIndex = m_movies.Items.Count - 1;
                // Resizes from the width saved in the constructor, since the labels differ per
                // region.
                ResizeComboBox(m_movies, m_initMovieWidth);

                m_tv.Items.Clear();
                m_tv.Items.AddRange((from i in m_gTVRatings[item.Key] select new Item { Key = i.Key, Value = i.Value }).ToArray());
                m_tv.SelectedIndex = m_tv.Items.Count - 1;
                ResizeComboBox(m_tv, m_initTvWidth);

                // The app list does not depend on region, yet its selection is still reset to the
                // last item. This is why LoadData sets apps after the region.
                m_apps.SelectedIndex = m_apps.Items.Count - 1;
            }
            // This is reported even when no region item is selected.
            Value_Changed(sender, e);
        }

        /// <summary>
        /// Event handle when value has changed by UI's controls
        /// </summary>
        private void Value_Changed(object sender, EventArgs e)
        {
            // All four boxes funnel into the base class's OnChanged with the original sender and
            // event args.
            this.OnChanged(sender, e);
        }

        #endregion

    }
}
