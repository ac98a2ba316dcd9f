/*
 * Keeps a static record of the view on screen as a name/type pair and reports view changes to
 * analytics when an analytics service is set. SetCurrentForHistory also stores the pair together
 * with its suppress-logging flag. After SetCurrent has replaced the current view for a while,
 * LogViewToReturn can restore that stored view and log it again.
 */
using System;
using Peldevio.Remoting;
namespace Peldevio
{
	public static class CurrentViewTracker
	{
		public static Tuple<string, string> currentLoggedView { get; private set; }

		/// <summary>
		/// Item3 holds the dontLogAnalytic flag, so returning to this view keeps the suppression
		/// chosen when it was recorded.
		/// </summary>
		private static Tuple<string, string, bool> mostRecentHistoryRecord;

		public static void SetCurrentForHistory (string name, string type, bool dontLogAnalytic = false)
		{
			var newView = new Tuple<string, string> (name, type);
			currentLoggedView = newView;
			mostRecentHistoryRecord = new Tuple<string, string, bool> (newView.Item1, newView.Item2, dontLogAnalytic);
			if (!dontLogAnalytic)
				LogIfRunning (name, type);
		}

		public static void SetCurrent (string name, string type, bool dontLogAnalytic = false)
		{
			currentLoggedView = new Tuple<string, string> (name, type);
			if (!dontLogAnalytic)
				LogIfRunning (name, type);

		}

		/// <summary>
		/// Does nothing until SetCurrentForHistory has been called at least once.
		/// </summary>
		public static void LogViewToReturn ()
		{
			if (mostRecentHistoryRecord == null)
				return;
			var viewToReturn = new Tuple<string, string> (mostRecentHistoryRecord.Item1, mostRecentHistoryRecord.Item2);
			if (mostRecentHistoryRecord != null && !mostRecentHistoryRecord.Item3)
				LogIfRunning (mostRecentHistoryRecord.Item1, mostRecentHistoryRecord.Item2);
			currentLoggedView = viewToReturn;

		}

		/// <summary>
		/// With no analytics service set, views are only tracked here and not reported.
		/// </summary>
		private static void LogIfRunning (string name, string type)
		{
			if (RemotingManager.Analytics != null)
			{
				RemotingManager.Analytics.View (name, type);
			}
		}
	}
}
