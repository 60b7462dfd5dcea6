/*
 * Turns a past moment into a relative phrase. Get measures the span from now, and Format picks the
 * phrase from the thresholds table. Get then appends the moment itself, given in more detail the
 * further it lies from today.
 */
namespace Lib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class StrDateTime
    {
        /// <summary>
        /// Each key is the lower bound for its phrase, and Format uses the largest key that does
        /// not exceed the span. For 20 days that key is 13 days, giving "3 weeks ago" (20/7
        /// rounded).
        /// </summary>
        private static readonly IDictionary<TimeSpan, Func<TimeSpan, string>> thresholds =
        new Dictionary<TimeSpan, Func<TimeSpan, string>>
        {
			{TimeSpan.FromSeconds(0), t => "now"},
            {TimeSpan.FromSeconds(30), t => string.Format("{0} seconds ago", Math.Round(t.TotalSeconds, 0))},
			{TimeSpan.FromMinutes(1), t => "a minute ago"},
            {TimeSpan.FromMinutes(1.5), t => string.Format("{0} minutes ago", Math.Round(t.TotalMinutes, 0))},
            {TimeSpan.FromMinutes(50), t => "an hour ago"},
            {TimeSpan.FromHours(1.5), t => string.Format("{0} hours ago", Math.Round(t.TotalHours, 0))},
            {TimeSpan.FromHours(20), t => "yesterday"},
            {TimeSpan.FromDays(1.5), t => string.Format("{0} days ago", Math.Round(t.TotalDays, 0))},
            {TimeSpan.FromDays(6), t => "last week"},
            {TimeSpan.FromDays(13), t => string.Format("{0} weeks ago", Math.Round(t.TotalDays/ 7, 0))},
			{TimeSpan.FromDays(30), t => "a month ago"},
            {TimeSpan.FromDays(60), t => string.Format("{0} months ago", Math.Round(t.TotalDays /30, 0))},
			{TimeSpan.FromDays(345), t => "a year ago"},
            {TimeSpan.FromDays(547.5), t => string.Format("{0} years ago", Math.Round(t.TotalDays /365, 0))},
        };

        /// <summary>
        ///     Turns a given <see cref="DateTime"/> into a '* time ago' string.
        /// </summary>
        /// <param name="DateTime0">The <see cref="DateTime"/> to process.</param>
        /// <returns>The '* time ago' string.</returns>
        public static string Get(DateTime DateTime0)
        {
            DateTime DtAgora = DateTime.Now;
            TimeSpan Ts = DtAgora - DateTime0;

            // Moments in the future read as "now".
            if (Ts < TimeSpan.FromSeconds(0))
                return("now");

            // Shows the time alone for today, month/day plus time for this year, and the general
            // date and time otherwise, all in the current culture.
            if (DateTime0.Date == DtAgora.Date)
                return(Format(Ts) + " (" + String.Format("{0:t}", DateTime0) + ")");

            if (DateTime0.Year == DtAgora.Year)
                return(Format(Ts) + " (" + String.Format("{0:MM}/{0:dd} {0:t}", DateTime0, DateTime0, DateTime0) + ")");

            return (Format(Ts) + " (" + String.Format("{0:g}", DateTime0) + ")");
        }

        public static string Format(TimeSpan timeSpan)
        {
            string Result;
            // With nullable keys, LastOrDefault returns null when no key fits, as with a negative
            // span. MaxValue is not a key, so the lookup throws and the catch returns "".
            TimeSpan Ts = thresholds.Keys.OfType<TimeSpan?>()
                .OrderBy(t=> t)
                .Where(t => timeSpan >= t)
                .LastOrDefault() ?? TimeSpan.MaxValue;

            try
            {
                Result = thresholds[Ts].Invoke(timeSpan);
            }
            catch
            {
                Result = "";
            }

            return Result;
        }        
    }
}
