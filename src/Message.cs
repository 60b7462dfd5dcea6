/*
 * Holds one message's data as plain read-write properties: text and links, sender details,
 * location, counts, flags and an optional image held as a byte array, with no logic beyond storing
 * values.
 */
using System;

namespace Local
{
    public class Message
    {
        


        /// <summary>
        /// HeartF, NoteF and UpdateDate use explicit backing fields, but their setters only store
        /// the value, so they behave like the auto-properties below; a new Message starts with both
        /// flags false and UpdateDate at DateTime.MinValue.
        /// </summary>
        Boolean _HeartF;
        public Boolean HeartF
        {
            get { return _HeartF; }
            set
            {
                _HeartF = value;
            }
        }


        Boolean _NoteF;
        public Boolean NoteF
        {
            get { return _NoteF; }
            set
            {
                _NoteF = value;
            }
        }


        DateTime _UpdateDate;
        public DateTime UpdateDate
        {
            get { return _UpdateDate; }
            set
            {
                _UpdateDate = value;
            }
        }

        public Double Latitude { set; get; }
        public Double Longitude { set; get; }
        public Int32 HeartCount { set; get; }
        public Int32 Index { set; get; }
        public Int32 ViewCount { set; get; }
        public Int32 Margin { set; get; }
        public Int32 Margin1 { set; get; }


        public String AppF1 { set; get; }
        public String ChatId { set; get; }
        public String Flag { get; set; }
        public String ImageFile { set; get; }
        public String InOut { set; get; }
        public String Link { set; get; }
        public String LinkText { set; get; }
        public String Location { set; get; }
        public String MessageId { set; get; }
        public String Note { set; get; }
        public String LocationF { set; get; }
        public String Text { set; get; }
        public String UserId { set; get; }
        public String UserImage { set; get; }
        public String UserInitial { set; get; }
        public String UserName { set; get; }
        public String UserPhoto { set; get; }
        public String UserTextcolor { set; get; }
        public String ViewcellF { set; get; }

        /// <summary>
        /// The array reference is stored as given, so later changes made through the caller's array
        /// also show up here.
        /// </summary>
        public Byte[] ImageByte { get; set; }
    }

}
