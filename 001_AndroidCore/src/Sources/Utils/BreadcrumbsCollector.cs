/*
 * Keeps one shared text log of recent app actions (breadcrumbs) in a StringBuilder and returns it
 * as a single string on request. Each LeaveBreadcrumb call appends the action name, the caller's
 * file, member and line for Error actions, and the given text. Once the configured record count is
 * reached, the log is wiped and restarted rather than trimmed. A Tab_Selected record leaves its
 * line open, so the next record first appends the whole seconds elapsed since it and closes that
 * line.
 */
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System;

namespace Android.Core.Sources.Utils
{
    public class BreadcrumbsCollector
    {
        public enum BreadcrumbAction
        {
            Tab_Selected,
            Tab_Reselected,
            Activity_Created,
            Activity_Destroyed,
            Activity_Started,
            Activity_Stopped,
            Fragment_Started,
            Fragment_Stopped,
            Error,
            Event
        }

        /// <summary>
        /// Static and shared with every instance: the constructor overwrites it, and GetInstance
        /// falls back to it, 20 unless set before, when no instance exists yet.
        /// </summary>
        static int _maxRecordsCount = 20;

        static BreadcrumbsCollector _instance;

        StringBuilder breadCrumbs;
        bool timespanNeeded;
        int recordsCounter = 0;

        /// <summary>
        /// Milliseconds of the previous record; -1 means no record has been left yet, which yields
        /// an empty timespan.
        /// </summary>
        long lastBreadcrumbTime = -1;

        BreadcrumbsCollector(int maxrecordsCount)
        {
            _maxRecordsCount = maxrecordsCount;
            InitBuilder();
        }

        void InitBuilder()
        {
            breadCrumbs = new StringBuilder("BREADCRUMBS");
            breadCrumbs.AppendLine("----------------------------");
        }

        public static void InitInstance(int aMaxRecordsCount)
        {
            _instance = new BreadcrumbsCollector(aMaxRecordsCount);
        }

        public static BreadcrumbsCollector GetInstance()
        {
            if (_instance == null)
            {
                InitInstance(_maxRecordsCount);
            }

            return _instance;
        }

        public void Clear()
        {
            recordsCounter = 0;
            timespanNeeded = false;
            InitBuilder();
        }

        public async void LeaveBreadcrumb(BreadcrumbAction action, string breadcrumb, [CallerFilePath] string file = "",
            [CallerMemberName] string method = "", [CallerLineNumber] int line = 0)
        {
            await Task.FromResult<object>(null).ConfigureAwait(false);

            // The whole log is cleared before this record is added, e.g. with a maximum of 20 the
            // 21st call wipes the log and becomes record 1.
            if (recordsCounter >= _maxRecordsCount)
            {
                Clear();
            }

            // Must run before timespanNeeded is overwritten, because the pending timespan belongs
            // to the previous Tab_Selected record.
            AppendTimespan();
            timespanNeeded = action == BreadcrumbAction.Tab_Selected;

            //append action
            breadCrumbs.Append(action);

            if (action == BreadcrumbAction.Error)
            {
                AppendErrorInfo(file, method, line);
            }

            breadCrumbs.Append(": ");
            //append breadcrumb
            breadCrumbs.Append(breadcrumb);

            // A Tab_Selected line gets no newline here; the next call's AppendTimespan closes it.
            if (!timespanNeeded)
            {
                breadCrumbs.Append("\n");
            }

            recordsCounter++;
        }


        public string GetBreadcrumbs()
        {
            return breadCrumbs.ToString();
        }

        void AppendErrorInfo(string file, string method, int line)
        {
            this.breadCrumbs.Append("[!!!] Exception at: " + file + "." + method + " (line " + line + ")");
        }

        void AppendTimespan()
        {
            var currentTime = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);

            if (timespanNeeded)
            {
                // Integer division drops the fraction, e.g. 4500 ms between records becomes " (4
                // sec)".
                string timespanString = lastBreadcrumbTime == -1
                    ? ""
                    : " (" + (currentTime - lastBreadcrumbTime) / 1000 + " sec)";
                breadCrumbs.Append(timespanString + "\n");
            }

            // Updated on every call, so each timespan is measured from the record right before it.
            lastBreadcrumbTime = currentTime;
        }
    }
}
