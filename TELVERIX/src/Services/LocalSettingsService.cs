/*
 * Stores the app's user preferences and bookkeeping values in the CrossSettings key-value store,
 * exposed as static properties that read and write one string key each. Each getter returns a
 * fixed default until a value is stored. Enums are kept as integers, except the language, which is
 * kept as its name. The three version fields are set in memory, never stored, and are compared
 * against the stored "last seen" values to decide whether a changelog or technical upgrade is
 * pending. Clear wipes the whole store, so every property falls back to its default afterwards.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace TELVERIX.Services
{
    // Note that this class is not optimal (not everything is grouped into categories, namespaces)
    // but at least one can know very easily what he can find in the app settings.
    public class LocalSettingsService : TELVERIX.MVVM.BindableBase
    {
        #region Technical Stuff (For information only)
        /// <summary>
        /// These are plain static fields, not persisted, and hold 0 until assigned; the last-seen
        /// defaults below are derived from them.
        /// </summary>
        public static int ChangeLogiOSCurrentVersionToDisplay;
        public static int ChangeLogCurrentVersionToDisplay;
        public static int CurrentTechnicalVersion;
        #endregion

        public static void Clear()
        {
            // Clears every entry in the CrossSettings store, including keys written outside this
            // class, not just the ones declared here.
            CrossSettings.Current.Clear();
        }

        public static int Technical_LastSeenTechnicalVersion
        {
            // The default is current minus one, so a fresh install reads as one version behind
            // until a value is stored.
            get { var def = CurrentTechnicalVersion - 1; return CrossSettings.Current.GetValueOrDefault("Technical_LastSeenTechnicalVersion", def); }
            set { CrossSettings.Current.AddOrUpdateValue("Technical_LastSeenTechnicalVersion", value); }
        }

        public static bool Settings_Display_LockRotation
        {
            get { return CrossSettings.Current.GetValueOrDefault("Settings_Display_LockRotation", false); }
            set { CrossSettings.Current.AddOrUpdateValue("Settings_Display_LockRotation", value); }
        }

        public static int RateMeDisplayedCount
        {
            get { return CrossSettings.Current.GetValueOrDefault("RateMeDisplayedCount", 0); }
            set { CrossSettings.Current.AddOrUpdateValue("RateMeDisplayedCount", value); }
        }

        public static bool Various_DisplayAppInFullscreen
        {
            get { return CrossSettings.Current.GetValueOrDefault("Various_DisplayAppInFullscreen", true); }
            set { CrossSettings.Current.AddOrUpdateValue("Various_DisplayAppInFullscreen", value); }
        }

        public static string IAP_LastSeenRemoveAdsPrice
        {
            // The stored key has no IAP_ prefix; renaming it would orphan prices already saved.
            // "LOAD..." is shown until a store price has been written.
            get { return CrossSettings.Current.GetValueOrDefault("LastSeenRemoveAdsPrice", "LOAD..."); }
            set { CrossSettings.Current.AddOrUpdateValue("LastSeenRemoveAdsPrice", value); }
        }

        public static string IAP_LastSeenComboPrice
        {
            get { return CrossSettings.Current.GetValueOrDefault("LastSeenComboPrice", "LOAD..."); }
            set { CrossSettings.Current.AddOrUpdateValue("LastSeenComboPrice", value); }
        }

        public static string IAP_LastSeenThankYouPrice
        {
            get { return CrossSettings.Current.GetValueOrDefault("LastSeenThankYouPrice", "LOAD..."); }
            set { CrossSettings.Current.AddOrUpdateValue("LastSeenThankYouPrice", value); }
        }

        public static SyncTrigger Sync_SyncTrigger
        {
            // Stored as the enum's integer value; reordering or renumbering SyncTrigger changes
            // how existing saved values are read back.
            get { return (SyncTrigger)CrossSettings.Current.GetValueOrDefault("Sync_SyncTrigger", (int)SyncTrigger.SynchroniseWhenNewVideoDetected); }
            set { CrossSettings.Current.AddOrUpdateValue("Sync_SyncTrigger", ((int)value)); }
        }

        public static bool BackgroundSync_WifiOnly
        {
            get { return CrossSettings.Current.GetValueOrDefault("BackgroundSync_WifiOnly", true); }
            set { CrossSettings.Current.AddOrUpdateValue("BackgroundSync_WifiOnly", value); }
        }

        public static int ChangeLog_LastSeenVersion
        {
            // With ChangeLogCurrentVersionToDisplay = 5 and nothing stored, this returns 4, so
            // IsNewVersionToDisplay is true and VersionDelta is 1; after storing 5 they become
            // false and 0.
            get { var def = ChangeLogCurrentVersionToDisplay - 1; return CrossSettings.Current.GetValueOrDefault("ChangeLog_LastSeenVersion", def); }
            set { CrossSettings.Current.AddOrUpdateValue("ChangeLog_LastSeenVersion", value); }
        }
        /// <summary>
        /// Recomputed from the store on every read, so it changes as soon as
        /// ChangeLog_LastSeenVersion is written.
        /// </summary>
        public static bool ChangeLog_IsNewVersionToDisplay { get { return ChangeLogCurrentVersionToDisplay > ChangeLog_LastSeenVersion; } }
        public static int ChangeLog_VersionDelta { get { return ChangeLogCurrentVersionToDisplay - ChangeLog_LastSeenVersion; } }

        public static int ChangeLog_iOS_LastSeenVersion
        {
            // Same default-minus-one rule as the non-iOS changelog, kept under a separate key and
            // counter.
            get { var def = ChangeLogiOSCurrentVersionToDisplay - 1; return CrossSettings.Current.GetValueOrDefault("ChangeLog_iOS_LastSeenVersion", def); }
            set { CrossSettings.Current.AddOrUpdateValue("ChangeLog_iOS_LastSeenVersion", value); }
        }
        public static bool ChangeLog_iOS_IsNewVersionToDisplay { get { return ChangeLogiOSCurrentVersionToDisplay > ChangeLog_iOS_LastSeenVersion; } }
        public static int ChangeLog_iOS_VersionDelta { get { return ChangeLogiOSCurrentVersionToDisplay - ChangeLog_iOS_LastSeenVersion; } }

        public static Helpers.AvailableLanguages UI_SelectedLanguage
        {
            get
            {
                Helpers.AvailableLanguages lang;
                // The empty-string default makes TryParse fail, which is how "never chosen" falls
                // through to the runtime language.
                var ret = System.Enum.TryParse(CrossSettings.Current.GetValueOrDefault("UI_SelectedLanguage", string.Empty), out lang);
                // Return the saved language or the current runtime one (normally the default language choosen in the app)
                return ret ? lang : Helpers.LanguageHelper.GetAppCurrentRuntimeLanguage();
            }
            // Saved as the enum member's name ("G" format) rather than its number, so the parse in
            // the getter can read it back.
            set { CrossSettings.Current.AddOrUpdateValue("UI_SelectedLanguage", value.ToString("G")); }
        }

        public static TELVERIX.Models.TelverixFontSize UI_FontSize
        {
            // Stored as an int; Normal is returned until a size has been saved.
            get { var defSize = TELVERIX.Models.TelverixFontSize.Normal;  return (TELVERIX.Models.TelverixFontSize)CrossSettings.Current.GetValueOrDefault("UI_FontSize", (int)defSize); }
            set { CrossSettings.Current.AddOrUpdateValue("UI_FontSize", (int)value); }
        }

        public static string UI_SelectedFontColor
        {
            get { return CrossSettings.Current.GetValueOrDefault("UI_SelectedFontColor", ""); }
            set { CrossSettings.Current.AddOrUpdateValue("UI_SelectedFontColor", value); }
        }

        public static bool IsFirstSyncEverDone
        {
            get { return CrossSettings.Current.GetValueOrDefault("IsFirstSyncEverDone", false); }
            set { CrossSettings.Current.AddOrUpdateValue("IsFirstSyncEverDone", value); }
        }
    }
}
