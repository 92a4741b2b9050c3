/*
 * User-scoped settings are read and written through the ApplicationSettingsBase indexer under each
 * property's own name; DefaultSettingValue gives the value used while nothing has been saved.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace OTLoV.Properties
{
    /// <summary>
    /// The user's settings, kept between runs: the templates folder, the favourite folders and
    /// the window's place and size.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// One shared instance, wrapped by Synchronized so that calls from several threads on it
        /// are serialized.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpgradeRequired { get => (bool)this[nameof(UpgradeRequired)]; set => this[nameof(UpgradeRequired)] = value; }

        /// <summary>
        /// With no default given, this collection can read as null before a value is stored.
        /// </summary>
        [UserScopedSetting]
        public StringCollection FavoriteFolders { get => (StringCollection)this[nameof(FavoriteFolders)]; set => this[nameof(FavoriteFolders)] = value; }

        /// <summary>
        /// An empty default means no templates folder is set.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")]
        public string PathTemplate { get => (string)this[nameof(PathTemplate)]; set => this[nameof(PathTemplate)] = value; }

        /// <summary>
        /// The left column's star width against 1 for the right one.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0.333")]
        public double TemplateWidth { get => (double)this[nameof(TemplateWidth)]; set => this[nameof(TemplateWidth)] = value; }

        /// <summary>
        /// The defaults give a 1000 by 700 window placed 40 from the top and 40 from the left.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("1000")]
        public double FormWidth { get => (double)this[nameof(FormWidth)]; set => this[nameof(FormWidth)] = value; }

        [UserScopedSetting, DefaultSettingValue("700")]
        public double FormHeight { get => (double)this[nameof(FormHeight)]; set => this[nameof(FormHeight)] = value; }

        [UserScopedSetting, DefaultSettingValue("40")]
        public double FormTop { get => (double)this[nameof(FormTop)]; set => this[nameof(FormTop)] = value; }

        [UserScopedSetting, DefaultSettingValue("40")]
        public double FormLeft { get => (double)this[nameof(FormLeft)]; set => this[nameof(FormLeft)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool FormMaximized { get => (bool)this[nameof(FormMaximized)]; set => this[nameof(FormMaximized)] = value; }
    }
}
