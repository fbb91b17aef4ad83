// Stand-in for the CoreX analytics SDK: it sends nothing; it records each call and prints it as one line.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreX.Analytics;

namespace CoreX.Analytics
{
    public enum ProgressionStatus
    {
        Start,
        Complete,
        Fail
    }
}

namespace CoreX
{
    public static class CxApi
    {
        public static readonly AnalyticsApi Analytics = new AnalyticsApi();
    }

    public class AnalyticsApi
    {
        public readonly List<string> calls = new List<string>();

        public void TrackEvent(string name)
        {
            Record("TrackEvent", name);
        }

        public void TrackEvent(string name, Dictionary<string, object> args)
        {
            Record("TrackEvent", new[] { name }.Concat(args.Select(a => a.Key + "=" + a.Value)).ToArray());
        }

        public void TrackGameProgress(ProgressionStatus status, string mode, string campaign, string level, int score)
        {
            Record("TrackGameProgress", status, mode, campaign, level, score);
        }

        private void Record(string method, params object[] args)
        {
            var call = method + "(" + string.Join(", ", args) + ")";
            calls.Add(call);
            Console.WriteLine(call);
        }
    }
}
