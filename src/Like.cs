/*
 * Remembers which message ids are liked, using two rotating hash sets that are stored as XML
 * strings in settings. Get and Set both load the sets lazily through Read. Set adds to the active
 * set or removes from both. Every tenth Set call, Write saves both sets back to settings.
 */
using System;
using System.Collections.Generic;

namespace Local
{
    class Like
    {
        /// <summary>
        /// Size limit of the active set; once it is reached, the next Set rotates to the other set.
        /// </summary>
        private const int LikeHashSetX = 1000;
        private static bool LikeHashSetF = false;
        /// <summary>
        /// Counts Set calls since the last automatic save, cycling from 0 to 9.
        /// </summary>
        private static int SetC = 0;
        private static HashSet<string>[] LikeHashSet = new HashSet<string>[2];

        public static bool Get(string MessageId)
        {
            Read();
            if (LikeHashSet[0].Contains(MessageId) || LikeHashSet[1].Contains(MessageId))
            {
                return true;
            }
            return false;
        }

        public static void Set(string MessageId, bool LikeF)
        {
            Read();
            // Example: set 0 holds 1000 ids, so the index becomes 1 and set 1 is cleared, dropping
            // the oldest generation while Get still sees set 0.
            if (LikeHashSet[Helpers.Settings.LikeHashSetI].Count >= LikeHashSetX)
            {
                if (Helpers.Settings.LikeHashSetI == 0)
                {
                    Helpers.Settings.LikeHashSetI = 1;
                }
                else
                {
                    Helpers.Settings.LikeHashSetI = 0;
                }
                LikeHashSet[Helpers.Settings.LikeHashSetI].Clear();
            }
            if (LikeF)
            {
                LikeHashSet[Helpers.Settings.LikeHashSetI].Add(MessageId);
            }
            else
            {
                // Unliking removes the id from both sets, as Get reads either.
                LikeHashSet[0].Remove(MessageId);
                LikeHashSet[1].Remove(MessageId);
            }
            // This counts calls rather than changes, so up to nine recent calls stay unsaved until
            // Write runs.
            SetC++;
            if (SetC == 10)
            {
                SetC = 0;
                Write();
            }
        }

        private static void Read()
        {
            if (!LikeHashSetF)
            {
                // The flag is set first, so the sets are loaded only once per process.
                LikeHashSetF = true;
                LikeHashSet[0] = Lib.Lib.StrObjXml<HashSet<string>>(Helpers.Settings.LikeHashSet0);
                // A null result from the XML conversion falls back to an empty set.
                if(LikeHashSet[0] == null)
                {
                    LikeHashSet[0] = new HashSet<string>();
                }
                LikeHashSet[1] = Lib.Lib.StrObjXml<HashSet<string>>(Helpers.Settings.LikeHashSet1);
                if (LikeHashSet[1] == null)
                {
                    LikeHashSet[1] = new HashSet<string>();
                }
            }
        }

        public static void Write()
        {
            // Saving only after a load keeps the null array slots from overwriting the stored
            // sets.
            if (LikeHashSetF)
            {
                Helpers.Settings.LikeHashSet0 = Lib.Lib.StrXmlObj(LikeHashSet[0]);
                Helpers.Settings.LikeHashSet1 = Lib.Lib.StrXmlObj(LikeHashSet[1]);
            }
        }
    }
}
