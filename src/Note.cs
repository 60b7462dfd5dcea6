/*
 * Holds the data for one note or chat list item: flags, user identity and display values, text, an
 * update time and a list of image files. It has no logic, and every property can be read and
 * written freely.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace Local
{
	public class Note
	{
		public bool NewF { get; set; } //NewF
		public bool ShowMediaF { get; set; } //ShowMediaF
		public bool ShowTextF { get; set; } //ShowTextF
		public int CommentCount { get; set; } //CommentCount
		public int Margin { get; set; }
		public string AppF { get; set; } //AppF
		public string ChatId { get; set; } //ChatId
		public string Flag { get; set; } //Flag
		public string Flag_Comment { get; set; } //Flag_Comment
		public string InOut { get; set; } //InOut
		public string Location { get; set; } //Location
		public string NewImage { get; set; } //NewImage
		/// <summary>
		/// Named Note0 because in C# a member cannot have the same name as the class that encloses
		/// it.
		/// </summary>
		public string Note0 { get; set; } //Note
		public string Text { get; set; } //Text
		public string UserId { get; set; } //UserId
		public string UserImage { get; set; } //UserImage
		public string UserInitial { get; set; }  //UserInitial
		public string UserName { get; set; } //UserName
		public string UserPhoto { get; set; } //UserPhoto
		public string UserTextcolor { get; set; } //UserTextcolor
		public string ViewcellF { get; set; } //ViewcellF
		public DateTime UpdateDate { get; set; } //UpdateDate
		/// <summary>
		/// An ArrayList is untyped, so each element has to be cast when it is read.
		/// </summary>
		public ArrayList ImageFile { get; set; }

	}
}
