/*
 * Keeps a list of daily play counts, loaded from and saved to a local file, and uses it to track
 * daily goal completion and streaks. SongWasJustPlayed increments today's entry or appends a new
 * one, marks it reached once plays meet the diary manager's goal, and saves. The date queries scan
 * from the end of the list, and two of them stop at the first older entry, so entries must stay in
 * time order. SyncWithBackend merges the last seven days with the server entry by entry, while
 * GetDailyProgressesFromBackend replaces the local list with the server's.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GuitarDiaryInner {
	internal class DailyGoalManager {

		public GuitarDiaryManager diaryManager;
		/// <summary>
		/// Ordered oldest to newest; appends and the sort in SyncWithBackend keep that order.
		/// </summary>
		List<DailyProgress> dailyProgressList;

		/// <summary>
		/// Name under which LocalData stores the list.
		/// </summary>
		private readonly string fileName = "DailyProgress";

		public DailyGoalManager() {
			diaryManager = GuitarDiaryManager.Instance();
			LoadDailyProgresses();
		}

		public void SongWasJustPlayed() {

			if (dailyProgressList == null) {
				LoadDailyProgresses();
			}

			bool shouldCreateDailyProgress = false;
			DailyProgress dailyProgress = null;

			// Only the newest entry is checked, so today's entry, if any, is expected to be last.
			var dp = dailyProgressList.Count > 0 ? dailyProgressList[dailyProgressList.Count - 1] : null;
			dailyProgress = dp;

			// See if there is today's daily progress there
			if (dp != null) {
				var date = TimeUtils.UnixTimeStampToDateTime(dp.timestamp);
				if (date.Date == DateTime.Today) {
					dp.plays++;
					// Logs to analytics only on the play that first reaches the goal for the day.
					if (!dp.reached) {
						if (dp.plays >= diaryManager.GetDailyGoal()) {
							dp.reached = true;
							MellevelAnalytics.Instance().MixpanelLogEvent("Daily goal reached", new Dictionary<string, object> { { "goal", string.Empty + diaryManager.GetDailyGoal() } });
							MellevelAnalytics.Instance().FlurryLogEvent("Daily goal reached", new Dictionary<string, string> { { "goal", string.Empty + diaryManager.GetDailyGoal() } });
						}
					}
				} else {
					shouldCreateDailyProgress = true;
				}
			} else {
				shouldCreateDailyProgress = true;
			}

			if (shouldCreateDailyProgress) {
				dailyProgress = new DailyProgress();
				dailyProgress.timestamp = TimeUtils.DateTimeToUnixTimeStamp(DateTime.Now);
				dailyProgress.plays = 1;
				// With a goal of 1, the first play of a new day already reaches it.
				if (dailyProgress.plays >= diaryManager.GetDailyGoal()) {
					dailyProgress.reached = true;
				}

				dailyProgressList.Add(dailyProgress);
			}

			// Runs on every play after the goal is reached that day, not only on the play that
			// reached it.
			if (dailyProgress.reached) {
				diaryManager.MaybeIncreaseCurrentStreakByOne();
			}

			SaveDailyProgresses();
		}

		/// <summary>
		/// Checks if the player reached the daily goal yesterday.
		/// Returns false if there is no entry for yesterday.
		/// </summary>
		public bool ReachedGoalYesterday() {

			var yesterday = DateTime.Now.AddDays(-1);

			bool yesterdayResult = false;
			if (dailyProgressList == null) {
				LoadDailyProgresses();
			}
			// Scans backward and stops at the first entry older than yesterday; with entries for
			// days 5, 6 and 8 and yesterday being day 7, it stops at day 6 and returns false.
			for (int i = dailyProgressList.Count - 1; i >= 0; i--) {
				var dp = dailyProgressList[i];
				var date = TimeUtils.UnixTimeStampToDateTime(dp.timestamp);
				if (yesterday.Date == date.Date) {
					yesterdayResult = dp.reached;
					break;
				} else if (date.Date < yesterday.Date) {
					break;
				}
			}

			return yesterdayResult;
		}

		public int GetPlaysForDate(DateTime dateTime) {
			int plays = 0;
			var dp = GetDailyProgressForDateTime(dateTime);
			// A day with no entry counts as 0 plays.
			if (dp != null) {
				plays = dp.plays;
			}
			return plays;
		}

		private DailyProgress GetDailyProgressForDateTime(DateTime dateTime) {
			if (dailyProgressList == null) {
				LoadDailyProgresses();
			}
			DailyProgress result = null;
			// Unlike the other date scans, this one never stops early and searches the whole list,
			// returning null if no entry matches.
			for (int i = dailyProgressList.Count - 1; i >= 0; i--) {
				var dp = dailyProgressList[i];
				var date = TimeUtils.UnixTimeStampToDateTime(dp.timestamp);
				if (dateTime.Date == date.Date) {
					result = dp;
					break;
				}
			}
			return result;
		}

		public bool ReachedGoalOnDate(DateTime dateTime) {

			bool result = false;

			if (dailyProgressList == null) {
				LoadDailyProgresses();
			}
			for (int i = dailyProgressList.Count - 1; i >= 0; i--) {
				var dp = dailyProgressList[i];
				var date = TimeUtils.UnixTimeStampToDateTime(dp.timestamp);
				if (dateTime.Date == date.Date) {
					result = dp.reached;
					break;
				} else if (date.Date < dateTime.Date) {
					break;
				}
			}

			return result;
		}


		public void LoadDailyProgresses()
		{
			// With no file yet, the list starts empty, so the callers never see null.
			if (!LocalData.FileExists(fileName))
			{
				Debug.Log("No previous data, creating new DailyProgress list");
				dailyProgressList = new List<DailyProgress>(); 
				return;
			}

			string text = LocalData.LoadTextFromFile(fileName);
			// An empty file also gives an empty list instead of a parse.
			if (text != string.Empty)
			{
				var jsonList = JSONList.CreateFromJson(text);
				dailyProgressList = LocalData.ReadJSONListToListObjects<DailyProgress>(jsonList);
			} else
			{
				Debug.Log("Couldn't find the file, creating new DailyProgress list");
				dailyProgressList = new List<DailyProgress>(); 
			}
		}

		public void SaveDailyProgresses()
		{
			JSONList jsonList = new JSONList();
			jsonList.jsonList = LocalData.ConvertToJSONList<DailyProgress>(dailyProgressList);
			var json = JsonUtility.ToJson(jsonList);

			// A failed save is only logged; the list in memory stays as it was.
			bool saveSuccessful = LocalData.SaveTextToFile(fileName, json);

			if (!saveSuccessful)
			{
				Debug.Log("Saving user data failed");
			}
		}

		#region Backend Synchronization

		public void SyncWithBackend() {

			// Midnight six days ago plus today covers seven days; the loop below moves weekAgo
			// forward one day at a time.
			var weekAgo = DateTime.Now.AddDays(-6).Date;

			BackendManager.Instance().GetDailyProgressesAfterTimestamp(TimeUtils.DateTimeToUnixTimeStamp(weekAgo), (success, response, returnObject) => {
				if (success) {
					for (var day = 0; day < 7; day++) {
						var localDailyProgress = GetDailyProgressForDateTime(weekAgo);
						// Stays true only when no server entry matches the day being checked.
						bool existsOnLocal = true;
						foreach (var backendDailyProgress in returnObject) {
							var datetime = TimeUtils.UnixTimeStampToDateTime(backendDailyProgress.timestamp);
							if (datetime.Date == weekAgo.Date) {
								existsOnLocal = false;
								// if backend's daily progress has been played more often
								if (localDailyProgress == null) {
									dailyProgressList.Add(backendDailyProgress);
								} else if (backendDailyProgress.plays > localDailyProgress.plays) {
									localDailyProgress.id = backendDailyProgress.id;
									localDailyProgress.plays = backendDailyProgress.plays;
									localDailyProgress.reached = backendDailyProgress.reached;
									localDailyProgress.timestamp = backendDailyProgress.timestamp;
									localDailyProgress.updatedAtTimestamp = backendDailyProgress.updatedAtTimestamp;
									localDailyProgress.fCUserDataId = backendDailyProgress.fCUserDataId;
								} else if (backendDailyProgress.plays < localDailyProgress.plays) {
									localDailyProgress.id = backendDailyProgress.id;
									BackendManager.Instance().UpdateDailyProgress(localDailyProgress, (success2, response2, returnObject2) => {
										Debug.Log("Updating daily progress returned with response: " + response2.ToString());
									});
								}
								break;
							}
						}
						// daily progress doesn't exist on the backend
						if (existsOnLocal && localDailyProgress != null) {
							BackendManager.Instance().CreateDailyProgress(localDailyProgress, (success2, response2, returnObject2) => {
								Debug.Log("Creating daily progress returned with response: " + response2.ToString());
							});
						}
						weekAgo = weekAgo.AddDays(1);
					}
					// Appended server entries can break the time order, so the list is sorted
					// again before it is saved.
					dailyProgressList.Sort((a, b) => a.timestamp.CompareTo(b.timestamp));
					SaveDailyProgresses();
				} else {
					Debug.Log("Getting daily progresses failed with response: " + response.ToString());
				}
			});
		}

		public void GetDailyProgressesFromBackend() {
			var weekAgo = DateTime.Now.AddDays(-6).Date;

			BackendManager.Instance().GetDailyProgressesAfterTimestamp(TimeUtils.DateTimeToUnixTimeStamp(weekAgo), (success, response, returnObject) => {
				if (success) {
					// On success the local list becomes exactly the server's entries from the last
					// seven days, and older local days are dropped.
					dailyProgressList.Clear();
					foreach (var dp in returnObject) {
						dailyProgressList.Add(dp);
					}
					SaveDailyProgresses();
				} else {
					Debug.Log("Getting daily progresses failed with response: " + response.ToString());
				}
			});
		}

		#endregion
	}
}
