/*
 * Declares static field tables for the profile page, where each row holds an index, a column name,
 * a type name, an empty string, two 0/1 flags and an optional SQL expression text.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using static Local.Constants;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Net.Http;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.Runtime;
using Plugin.InAppBilling;

namespace Local
{
	public partial class ProfilePage : ContentPage
	{
		/// <summary>
		/// Each row's first value equals its position, 0 through 11; Bio alone is typed nstring,
		/// Count_Heart_Receive int32, and every other field string.
		/// </summary>
		public static object[,] ProfileA =
		{
			{  0, "User0","string","",1,1,"" }
			, {  1, "First_Name","string","",1,1,"" }
			, {  2, "Last_Name","string","",1,1,"" }
			, {  3, "Company","string","",1,1,"" }
			, {  4, "School","string","",1,1,"" }
			, {  5, "City","string","",1,1,"" }
			, {  6, "State","string","",1,1,"" }
			, {  7, "Country","string","",1,1,"" }
			, {  8, "Bio","nstring","",1,1,"" }
			, {  9, "Settings_Image_0","string","",1,1,"" }
			, { 10, "Settings_Image_1","string","",1,1,"" }
			, { 11, "Count_Heart_Receive","int32","",1,1,"" }
		};
		/// <summary>
		/// The last value is an SQL select expression aliased to the row's name; Count_Image, for
		/// example, counts rows whose Image_File is neither empty nor null, while Count_video has
		/// no expression and a 0 in the fifth column.
		/// </summary>
		public static object[,] ProfileCountA =
		{
			{  0, "Count_View", "int32", "", 1, 0, "sum(View_Count) as Count_View" }
			, {  1, "Count_Message", "int32", "", 1, 0, "count(*) as Count_Message" }
			, {  2, "Count_Image", "int32", "", 1, 0,
				"sum(case when (not Image_File='' and Image_File is not null) then 1 end) as Count_Image" }
			, {  3, "Count_video", "int32", "", 0, 0, "" }
		};
	}
}
