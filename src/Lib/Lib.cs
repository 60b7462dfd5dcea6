/*
 * Static helpers for converting text, numbers and dates, for cutting up delimited and markup text,
 * and for running one shared timer. Most text parsing goes through StrGet, which finds the n-th
 * start marker and returns the text up to the next end marker. StrPck, StrPckSep, StrGetLink and
 * StrListXml are thin wrappers around it. The StrList* methods read and fill rows of a
 * two-dimensional object table: columns 1 to 3 are joined as text, columns 4 and 5 are int flags,
 * and column 6 can replace column 1. StrSht trims the trailing separator these methods leave.
 * TimerStart and TimerStop share the static Clock field.
 */
namespace Lib
{
    using Xamarin.Forms;
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Http;
    using System.Xml.Serialization;
    using System.Timers;
    using Xamarin.Essentials;
    using Local;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Collections.ObjectModel;

    internal class Lib 
    {
        /// <summary>
        /// Field separator used by StrPckSep; StrListVal expects its values joined with it.
        /// </summary>
        public static string SepCol = "[c]";

        /// <summary>
        /// Holds only the timer most recently created by TimerStart.
        /// </summary>
        static System.Timers.Timer Clock;

        /// <summary>
        /// A zero denominator yields 0 instead of infinity or NaN, so ClcDivDouble(5, 0) returns 0.
        /// </summary>
        public static double ClcDivDouble(double Num, double Dem)
        {
            if (Dem == 0)
                return 0;
            else
                return Num / Dem;
        }

        public static DateTime ConvertDateTimeString(string String0) 
        {
            DateTime Result = DateTime.Now;

            // Parsing with the invariant culture lets the "M/d/yyyy h:mm:ss tt" text from
            // ConvertStringDateTime read back in. When parsing fails, TryParse sets Result to
            // DateTime.MinValue, and that is what the caller gets.
            DateTime.TryParse(String0, CultureInfo.InvariantCulture, DateTimeStyles.None, out Result);
            
            return Result;
        }
        
        public static string ConvertStringDateTime(DateTime DateTime0) 
        {
            // Matches what ConvertDateTimeString parses. The invariant culture keeps the
            // separators and the AM/PM designator independent of device settings.
            return DateTime0.ToString("M/d/yyyy h:mm:ss tt", CultureInfo.InvariantCulture);
        }

        public static int ConvertIntString(string String0)
        {
            int Result = 0;

            // Uses the current culture; unparsable, null or out-of-range text gives 0.
            int.TryParse(String0, out Result);

            return Result;
        }

        public static double ConvertDoubleString(string String0) 
        {
            double Result = 0;

            // Numbers come from the server and from file names, both written without the phone's
            // culture.
            double.TryParse(String0, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Result);

            return Result;
        }

        public static void ObservableCollectionSort<T>(ObservableCollection<T> Collection, Comparison<T> Comparison)
        {
            // Sorting a copy and then moving items in place raises Move notifications rather than
            // a reset, so the existing item instances stay in the collection.
            var SortableList = new List<T>(Collection);
            SortableList.Sort(Comparison);

            for (int i = 0; i < SortableList.Count; i++)
            {
                // After step i, positions 0..i hold the first i+1 sorted items, so each Move only
                // pulls the next item forward. IndexOf makes the loop quadratic in the item count.
                Collection.Move(Collection.IndexOf(SortableList[i]), i);
            }
        }

        public static DateTime DateTimeLocalUtc(DateTime d0)
        {
            // The Kind of d0 is ignored: the value is always read as UTC and converted to device
            // local time.
            return DateTime.SpecifyKind(d0, DateTimeKind.Utc).ToLocalTime();
        }

        /// <summary>
        /// Splits on a separator of any length, trims each piece and drops empty ones, so "a, ,b,"
        /// split on "," gives ["a","b"].
        /// </summary>
        public static ArrayList ArraySplit(string Str, string Split)
        {
            int j;
            int i = 0;
            string Str1;

            ArrayList Result = new ArrayList();

            while (true)
            {
                if (i >= Str.Length)
                    break;

                j = Str.IndexOf(Split, i);

                // When no separator remains, the rest of the string is the last piece, and moving
                // i to the end stops the loop.
                if(j == -1)
                {
                    Str1 = Str.Substring(i, Str.Length - i).Trim();

                    if (Str1.Length > 0)
                        Result.Add(Str1);

                    i = Str.Length;
                }
                else
                {
                    Str1 = Str.Substring(i, j - i).Trim();

                    if(Str1.Length > 0)
                        Result.Add(Str1);

                    // Skips the whole separator, not just one character.
                    i = j + Split.Length;
                }
            }

            return Result;
        }

        public static Page GetParentPage(VisualElement element)
        {
            // Get Parent Page
            if (element != null)
            {
                // The walk starts at the parent, so the element itself is never returned, even
                // when it is a Page.
                var parent = element.Parent;
                while (parent != null)
                {
                    if (parent is Page)
                        return parent as Page;

                    parent = parent.Parent;
                }
            }

            return null;
        }

        public static bool HttpExist(string Url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url);
            // HEAD asks only for the status and headers, not the body.
            request.Method = "HEAD";

            // GetResponse throws WebException for error statuses as well as for network failures,
            // so any non-success answer yields false. WebRequest.Create runs before the try, so a
            // malformed URL throws to the caller.
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Cycles through 0..Max; with Max 3, a value of 3 becomes 0.
        /// </summary>
        public static int IntInc(int Value, int Max)
        {
            Value++;
            if (Value > Max)
                Value = 0;

            return Value;
        }

        /// <summary>
        /// Null or empty input is returned unchanged; otherwise at most Max leading characters are
        /// kept.
        /// </summary>
        public static string StrLeft(string Value, int Max)
        {
            if (string.IsNullOrEmpty(Value))
                return Value;

            if (Value.Length > Max)
            {
                return Value.Substring(0, Max);
            }

            return Value;
        }

        public static string StrXmlObj(object O)
        {
            // Serializes by the runtime type of O, so a derived instance writes its own members.
            XmlSerializer Xml = new XmlSerializer(O.GetType());
            StringWriter Str = new StringWriter();

            Xml.Serialize(Str, O);

            return Str.ToString();
        }
        public static T StrObjXml<T>(string xml) 
        {
            // Returns default(T) for null or empty text and for text that fails to deserialize,
            // because both catch blocks swallow the error.
            T Result = default;

            if (xml == null || xml == "")
                return Result;

            try
            {
                using (TextReader reader = new StringReader(xml))
                {
                    try
                    {
                        Result = (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                    }
                    catch (InvalidOperationException) // String passed is not XML, simply return defaultXmlObject
                    {
                    }
                }
            }
            catch (Exception)
            {    
            }

            return Result;
        }

        public static string StrListCol(object[,] o)
        {
            string Result = "";

            for (int i = 0; i < o.GetLength(0); i++)
            {
                // A row is selected when column 4 holds 1. It contributes column 6, or column 1
                // when column 6 is empty, followed by a comma that StrSht later drops. Column 4
                // cells must hold boxed ints or the cast throws.
                if ((int)o[i, 4] == 1)
                    if((string)o[i, 6] != "")
                      Result += (string)o[i, 6] + ",";
                    else 
                        Result += (string)o[i, 1] + ",";
            }

            return StrSht(Result);
        }

        public static string StrListColTyp(object[,] o)
        {
            string Result = "";

            for (int i = 0; i < o.GetLength(0); i++)
            {
                // Each row flagged in column 4 adds column 1 and column 2 with bars, so after
                // StrSht the result reads like "A|int|B|text".
                if ((int)o[i, 4] == 1)
                    Result += (string)o[i, 1] + "|" + (string)o[i, 2] + "|";
            }

            return StrSht(Result);
        }

        public static string StrListColTypVal(object[,] o)
        {
            string Result = "";

            for (int i = 0; i < o.GetLength(0); i++)
            {
                // Selects by column 5, not column 4, and adds column 3 as a third field for each
                // row.
                if ((int)o[i, 5] == 1)
                    Result += (string)o[i, 1] + "|" + (string)o[i, 2] + "|" + (string)o[i, 3] + "|";
            }

            return StrSht(Result);
        }

        /// <summary>
        /// Fills column 3 of the rows flagged in column 4, in row order, from the SepCol fields of
        /// Val. Because j counts only flagged rows, the field order matches the order StrListCol
        /// uses.
        /// </summary>
        public static void StrListVal(ref object[,] o, string Val)
        {
            int j = 0;

            for (int i = 0; i < o.GetLength(0); i++)
            {
                if ((int)o[i, 4] == 1)
                {
                    o[i, 3] = StrPckSep(Val, j);
                    j++;
                }
            }
        }

        public static string StrSht(string s)
        {
            // Trims first and then removes exactly one trailing character; empty or blank input
            // returns "".
            s = s.Trim();

            if (s.Length <= 0)
                return s;
            else
                return s.Substring(0, s.Length - 1);
        }

        public static string StrPck(string String, int Index)
        {
            // Wrapping the text in "|" makes field 0 start after the first marker. For
            // StrPck("a|b|c", 1), "|a|b|c|" has bars at 0, 2, 4 and 6; the second bar is at 2, and
            // the text up to the next bar is "b". Asking past the last field gives null.
            return StrGet("|" + String + "|", "|", "|", Index);
        }

        public static string StrPckSep(string String, int Index)
        {
            return StrGet(SepCol + String + SepCol, SepCol, SepCol, Index);
        }

        public static int StrCount(string String, string Search)
        {
            // Counts non-overlapping matches from the number of characters removed, so "a,b,c"
            // with "," gives 2.
            return (String.Length - String.Replace(Search, "").Length)  / Search.Length;
        }

        public static string StrGet(string String, string Beg, string End, int Index)
        {
            int i = 0,
                f,
                m = 0;

            // Runs Index+1 times, and each search starts one character after the previous hit, so
            // the loop finds the (Index+1)-th occurrence of Beg. Matches may overlap.
            for (; Index >= 0; Index--)
            {
                i = String.IndexOf(Beg, m);

                if (i == -1)
                    break;

                m = i + 1;
            }

            // Reached when there are fewer than Index+1 occurrences of Beg.
            if (i == -1)
                return null;

            int b = Beg.Length + i;
            string s = String.Substring(b, String.Length - b);

            // A null End returns everything after the chosen Beg.
            if (End == null)
                return s;
            else
            {
                f = s.IndexOf(End);

                // Having no End after the chosen Beg also gives null.
                if (f == -1)
                    return null;
                else
                    return s.Substring(0, f);
            }
        }

        public static string StrGetLink(string String)
        {
            string Result = null;
            // Only the first anchor is examined, and only an href in single quotes is found. "<a
            // href='x'>y</a>" gives " href='x'>y" and then "x".
            string R1 = StrGet(String, "<a", "</a>", 0);

            if(R1 != null)
            {
                Result = StrGet(R1,  "href='", "'", 0);
            }

            return Result;
        }

        public static List<String> StrListXml(string Xml)
        {
            int Index = 0;
            string Temp;
            List<String> Result = new List<string>();

            // "<string " becomes "<string>" and every "/>" in the text becomes "</string>", so
            // self-closing elements turn into paired tags that StrGet can match.
            Xml = Xml.Replace("<string ", "<string>");
            Xml = Xml.Replace("/>", "</string>");           

            // Index steps through the occurrences of "<string>" until StrGet returns null.
            while((Temp = StrGet(Xml, "<string>", "</string>", Index)) != null)
            {
                Result.Add(Temp);
                Index++;
            }

            return Result;
        }

        public static string StrK(int I)
        {
            // The N formats use the current culture. With "." as the decimal separator, 999 gives
            // "999", 1500 gives "1.5k" and 2500000 gives "2.5m".
            if (I < 1000)
                return string.Format("{0:N0}", I);
            else
                if (I < 1000000)
                    return string.Format("{0:N1}k", I / 1000.0);
                else
                    return string.Format("{0:N1}m", I / 1000000.0);
        }

        public static string StrComma(int I)
        {
            return string.Format("{0:N0}", I);
        }

        public static string MiscTransRemoveNonalphanumeric(string Str)
        {
            // Each disallowed character, including non-ASCII letters, becomes a space, so the
            // length is preserved.
            return Regex.Replace(Str, @"[^A-Za-z0-9 ]", " ", RegexOptions.Singleline);
        }

        public static string MiscTransRemoveNondigit(string Str)
        {
            return Regex.Replace(Str, @"[^0-9 ]", "", RegexOptions.Singleline);
        }

        public static string MiscTransRemoveHtml(string Str)
        {
            if (Str == null)
                return null;

            // The lazy match ends each tag at its first ">".
            return Regex.Replace(Str, "<(.|\\n)*?>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public static string MiscTransRemoveWww(string Str, string Rep)
        {
            // Replaces anchor elements, together with any surrounding square brackets, with Rep.
            // The negative lookahead keeps anchors whose text starts with "<a href='home".
            return Regex.Replace(Str, @"\[*(?!<a href='home)<a href(.|\n)*?</a>\]*", Rep, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public static string MiscTransRemoveUserProp(string Str, string Rep)
        {
           return Regex.Replace(Str, @"<span class='UserProp'>(.|\n)*?</span>", Rep, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public static string MiscTransRemove(string Str, string Beg, string End, string Rep)
        {
            // Beg and End are used as regex patterns rather than literal text, so callers must
            // escape characters such as "[" or "(".
            return Regex.Replace(Str,  Beg + "(.|\n)*?" + End, Rep, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        public static void TimerStart(ElapsedEventHandler Method, double Ms)
        {
            // Each call creates a new timer and overwrites Clock without stopping the previous
            // one, so TimerStop reaches only the latest. Elapsed runs on a thread-pool thread and
            // repeats every Ms milliseconds, since AutoReset defaults to true.
            Clock = new System.Timers.Timer();
            Clock.Interval = Ms;
            Clock.Elapsed += Method;
            Clock.Start();
        }

        public static void TimerStop()
        {
            if (Clock != null)
                Clock.Stop();
        }

        public static int FormIndexGet(int Size)
        {
            // Gives the same index for a whole day; on day 17 with Size 5 it returns 2. A Size of
            // 0 throws DivideByZeroException.
            return DateTime.Now.Day % Size;
        }

        public static string StrStrNull(string String0) 
        {
            return String0 == null ? "" : String0;
        }
    }
}
