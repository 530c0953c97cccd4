/*
 * Counts clicks per navigation path. AddTrace appends tab-indented screen names to one shared
 * static trace string. NewClick counts the clicked view ID under that trace, and ClearTrace resets
 * the trace to a given start.
 */
using System.Collections.Generic;

namespace MyCar.Droid
{
    public class ClickCounter
    {
        public static string Trace = "";
        public static int TraceCount = 0;
        public static Dictionary<string, int> Counts = new Dictionary<string, int>();
        public static void NewClick(string viewID)
        {
            string st = ClickCounter.Trace + "=>" + viewID;
            int count;
            Counts.TryGetValue(st, out count);
            // A key not seen before leaves count at 0, so its first click stores 1.
            Counts[st] = count + 1;
        }
        public static void AddTrace(string name)
        {
            ClickCounter.Trace += "\n";
            for (int t = 0; t < TraceCount; t++)
                ClickCounter.Trace += "\t";
            ClickCounter.Trace += name;
            TraceCount++;
        }
        public static void ClearTrace(string clearPiont)
        {
            ClickCounter.Trace = clearPiont;
            TraceCount = 0;
        }
    }
}
