/*
 * Defines a plain data class of user and display fields, a static class of service keys and
 * endpoint addresses, and an editor control that sets its requested height when its text changes.
 * The three types share no state and do not call each other.
 */
using System;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Plugin.Settings;
using Plugin.Settings.Abstractions;


namespace Local
{
    public class Block
    {
        public int Margin { get; set; }
        public string UserId { get; set; }
        public string User { get; set; }
        public string UserInitial { get; set; }
        public string Image { get; set; }
        public string ImageTextcolor { get; set; }
        /// <summary>
        /// This is separate from UpdateDate, and nothing here keeps the text and DateTime forms in
        /// step.
        /// </summary>
        public string UpdateDateS { get; set; }
        public string ViewcellF { get; set; }
        public DateTime UpdateDate { get; set; }
    }

    public static class Constants
    {
        public static string KeyService1 = "SERVICE_KEY_PART_1";
        public static string KeyService2 = "SERVICE_KEY_PART_2";
        /// <summary>
        /// Static fields are initialized in textual order, so both parts are already set when they
        /// are joined here; placed above them, this line would read them as null.
        /// </summary>
        public static string KeyService = KeyService1 + KeyService2;

        public static string AwsKey = "AWS_ACCESS_KEY_ID";
        public static string AwsPass = "AWS_SECRET_ACCESS_KEY";

        public static string GoogleApi = "GOOGLE_API_KEY";

        public static string UrlRest = "https://www.chatservice.example/italkservice.asmx";
        public static string UrlRestLive = "https://www.chatservice.example/live_server_0/liveservice.asmx";
        public static string UrlAws = "https://s3.amazonaws.com/app-bucket1";
        public static string UrlAwsFile = "https://s3.amazonaws.com/app-bucket1/file";
        public static string UrlAwsSettings = "https://s3.amazonaws.com/app-bucket1/settings";
        public static string UrlGooglePlace = "https://maps.googleapis.com/maps/api/place";

    }


    public class ExpandableEditor : Editor
    {

        public ExpandableEditor()
        {
            // The handler is attached in the constructor, so every instance responds from its
            // first text change.
            TextChanged += OnTextChanged;
        }
        ~ExpandableEditor()
        {
            TextChanged -= OnTextChanged;

        }

        void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // The same fixed height is requested on every change, so the request stays 120 however
            // much text is entered; before the first change the default size applies.
            HeightRequest = 120;
        }
    }
}
