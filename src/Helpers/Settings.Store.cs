/*
 * Keeps app values in the platform settings store as key/value pairs, each exposed as a static
 * property. Each get reads the store, and each set writes to it at once; nothing is cached in this
 * class. Each key is the property's own name via nameof, so renaming a property changes its key
 * and values stored under the old name stop being read. When a key is unset, its getter returns a
 * default: an empty string for text, false or true for flags, and 0 for the int.
 */
using System.Collections.Generic;
using Plugin.Settings.Abstractions;
using Plugin.Settings;

namespace Local.Helpers
{
    public static partial class Settings
    {
        /// <summary>
        /// Reads CrossSettings.Current on every access rather than keeping a reference, so every
        /// property uses whatever instance the plugin supplies at that moment.
        /// </summary>
        private static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        public static string BlockList
        {
            // Returns an empty string, not null, when the key was never written, so callers should
            // test for an empty string.
            get { return AppSettings.GetValueOrDefault(nameof(BlockList), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(BlockList), value); }
        }

        public static string ContactList
        {
            get { return AppSettings.GetValueOrDefault(nameof(ContactList), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(ContactList), value); }
        }

        public static string Cookie
        {
            get { return AppSettings.GetValueOrDefault(nameof(Cookie), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(Cookie), value); }
        }

        public static bool HeartBegF
        {
            // This flag reads false until written, unlike the Intro flags below.
            get { return AppSettings.GetValueOrDefault(nameof(HeartBegF), false); }
            set { AppSettings.AddOrUpdateValue(nameof(HeartBegF), value); }
        }

        public static bool IntroLocal
        {
            // Defaults to true, so on a fresh install each Intro flag reads as set until some code
            // writes false.
            get { return AppSettings.GetValueOrDefault(nameof(IntroLocal), true); }
            set { AppSettings.AddOrUpdateValue(nameof(IntroLocal), value); }
        }

        public static bool IntroNoteH
        {
            get { return AppSettings.GetValueOrDefault(nameof(IntroNoteH), true); }
            set { AppSettings.AddOrUpdateValue(nameof(IntroNoteH), value); }
        }

        public static bool IntroNoteL
        {
            get { return AppSettings.GetValueOrDefault(nameof(IntroNoteL), true); }
            set { AppSettings.AddOrUpdateValue(nameof(IntroNoteL), value); }
        }

        public static bool IntroNoteN
        {
            get { return AppSettings.GetValueOrDefault(nameof(IntroNoteN), true); }
            set { AppSettings.AddOrUpdateValue(nameof(IntroNoteN), value); }
        }

        public static bool IntroQa
        {
            get { return AppSettings.GetValueOrDefault(nameof(IntroQa), true); }
            set { AppSettings.AddOrUpdateValue(nameof(IntroQa), value); }
        }

        /// <summary>
        /// LikeHashSet0, LikeHashSet1 and LikeHashSetI are separate keys, and nothing in this class
        /// keeps their values consistent, so any coordination must happen in callers.
        /// </summary>
        public static string LikeHashSet0
        {
            get { return AppSettings.GetValueOrDefault(nameof(LikeHashSet0), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(LikeHashSet0), value); }
        }

        public static string LikeHashSet1
        {
            get { return AppSettings.GetValueOrDefault(nameof(LikeHashSet1), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(LikeHashSet1), value); }
        }

        /// <summary>
        /// Defaults to 0 when unset; nothing limits its range, so any int written is
        /// stored as is.
        /// </summary>
        public static int LikeHashSetI
        {
            get { return AppSettings.GetValueOrDefault(nameof(LikeHashSetI), 0); }
            set { AppSettings.AddOrUpdateValue(nameof(LikeHashSetI), value); }
        }

        public static string Password
        {
            get { return AppSettings.GetValueOrDefault(nameof(Password), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(Password), value); }
        }

        public static string PlaceList
        {
            get { return AppSettings.GetValueOrDefault(nameof(PlaceList), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(PlaceList), value); }
        }

        public static string User0
        {
            // User0 and UserId are stored under distinct keys, so writing one leaves the other
            // unchanged.
            get { return AppSettings.GetValueOrDefault(nameof(User0), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(User0), value); }
        }

        public static string UserId
        {
            get { return AppSettings.GetValueOrDefault(nameof(UserId), ""); }
            set { AppSettings.AddOrUpdateValue(nameof(UserId), value); }
        }
    }
}
