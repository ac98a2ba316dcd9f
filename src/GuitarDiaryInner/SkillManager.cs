/*
 * Holds every skill loaded from the bundled skills list, keyed by skill id, and keeps each skill's
 * progress in step with a local file and a backend. LoadSkillsFromJson must run first: it fills
 * the dictionary, gives each skill a badge and a blank progress, then overlays progress read from
 * the file, whose entries are matched against ids already in the dictionary. SkillEventTriggered
 * turns gameplay events into progress and saves the file when anything moved. SyncWithBackend
 * merges local and remote progress, while GetSkillProgressesFromBackend replaces local progress
 * with the remote set. Both save locally afterwards and pass progress changes on to
 * GuitarDiaryManager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;

namespace GuitarDiaryInner
{
	public class SkillManager
    {
        /// <summary>
        /// Skills by skillId. Only LoadSkillsFromJson fills this map, and every later lookup, save
        /// and sync walks or indexes it.
        /// </summary>
        private Dictionary<int, Skill> skills = new Dictionary<int, Skill>();
        /// <summary>
        /// Name of the local file that LoadSkillProgresses reads and SaveSkillProgresses writes.
        /// </summary>
        private string fileName = "SkillProgress";

        public SkillManager()
        {
        }

        public void LoadSkillsFromJson()
        {
            // Reads the skill definitions from the Resources folder. The asset holds a JSONList
            // whose entries each deserialize to one Skill.
            TextAsset jsonAsset = (TextAsset)Resources.Load<TextAsset>("Skills/SkillsList");
            JSONList jsonList = JsonUtility.FromJson<JSONList>(jsonAsset.text);

            List<Skill> loadedSkills = LocalData.ReadJSONListToListObjects<Skill>(jsonList);

            foreach(Skill skill in loadedSkills)
            {
                // Dictionary.Add throws if two definitions share a skillId, which stops the rest
                // of the loading, including the progress step.
                skills.Add(skill.skillId, skill);
                // Badges are looked up by skill id as the sprite name, e.g. skill 12 loads
                // BadgeImages/12. A missing sprite falls back to the temp badge.
                Sprite img = Resources.Load<Sprite>("Skills/BadgeImages/" + skill.skillId);
                if(img == null)
                {
                    skill.SetSkillBadge(Resources.Load<Sprite>("Skills/BadgeImages/temp"));
                }
                else
                {
                    skill.SetSkillBadge(img);
                }
                // Every skill starts with a blank progress so later code can read progress without
                // a null check. Saved values replace it in LoadSkillProgresses.
                skill.SetSkillProgress(new SkillProgress());
            }
            Debug.Log("Loaded skills amount: " + loadedSkills.Count);

            // Progress is applied only after the dictionary is filled, because saved entries for
            // ids not in it are dropped.
            LoadSkillProgresses();
        }

        /// <summary>
        /// Checks every unfinished skill against one event and reports progress where it matches.
        /// The song argument is dereferenced only by the Chord and Genre cases, so it may be null
        /// when no such skill matches.
        /// </summary>
        public void SkillEventTriggered(SkillEvent skillEvent, Song song = null)
        {
            // Tracks whether any skill moved, so the file is written at most once per event.
            bool newProgress = false;
            foreach(Skill skill in skills.Values)
            {
                // Completed skills never gain further progress.
                if(skill.Completed()) 
                {
                    continue;
                }

                // Skills tied to a specific event count one step for each matching event.
                if(skill.relatedEvent != SkillEvent.None && skill.relatedEvent == skillEvent)
                {
                    ReportProgressForSkill(skill.skillId);
                    newProgress = true;
                }
                else if(skill.relatedEvent == SkillEvent.None && skill.relatedEvent == skillEvent)
                {
                    // Check if song related event has specific chord level requirement
                    if(skill.requiresSpecificChordLevel && skill.requiredChordLevel != GuitarDiaryManager.Instance().GetCurrentChordLevel())
                    {
                        // Skills with a chord-level requirement are skipped unless the manager's
                        // current chord level equals it.
                        continue;
                    }
                    // This branch is reached only when both the skill's event and the triggered
                    // event are None. The parameter then chooses what else the song must satisfy.
                    switch(skill.relatedSongParameter) 
                    {
                        // No parameters, event on its own is count
                        case SongSkillParameter.None:
                            ReportProgressForSkill(skill.skillId);
                            newProgress = true;
                            break;
                        case SongSkillParameter.Chord:
                            // Chords are reduced with ChordService.SimplifiedChord before
                            // matching, so songParameterValue must be in simplified form. The set
                            // also drops repeated chords.
                            HashSet<string> simplified_chords = new HashSet<string>();
                            foreach(string chord in song.usedChords())
                            {
                                simplified_chords.Add(ChordService.SimplifiedChord(chord));
                            }
                            if(simplified_chords.Contains(skill.songParameterValue))
                            {
                                ReportProgressForSkill(skill.skillId);
                                newProgress = true;
                            }
                            break;
                        case SongSkillParameter.Genre:
                            // The genre matches by its ToString name, compared case-sensitively
                            // with songParameterValue.
                            if(song.genre.ToString() == skill.songParameterValue)
                            {
                                ReportProgressForSkill(skill.skillId);
                                newProgress = true;
                            }
                            break;
                        case SongSkillParameter.Time:
                            // Uses the device's local clock at the moment of the event.
                            DateTime time = System.DateTime.Now;
                            // early covers local hours 5 to 8, so a play at 08:59 counts and one
                            // at 09:00 does not. late covers hours 22, 23, 0 and 1, wrapping past
                            // midnight.
                            if(skill.songParameterValue == "early" && time.Hour > 4 && time.Hour < 9)
                            {
                                ReportProgressForSkill(skill.skillId);
                                newProgress = true;
                            } else if (skill.songParameterValue == "late" && (time.Hour > 21 || time.Hour < 2))
                            {
                                ReportProgressForSkill(skill.skillId);
                                newProgress = true;
                            }
                            break;
                    }
                }
            }
            // One save after all skills are checked, rather than one per skill.
            if(newProgress)
            {
                SaveSkillProgresses();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id; the callers here pass ids taken from the
        /// dictionary itself. The manager is told only when Skill.ReportProgress returns true.
        /// </summary>
        private void ReportProgressForSkill(int id)
        {
            if(skills[id].ReportProgress())
            {
                GuitarDiaryManager.Instance().SkillProgressed(skills[id]);
            }
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public Skill GetSkillWithId(int id)
        {
            if(skills.ContainsKey(id))
            {
                return skills[id];
            }
            return null;
        }

        public List<Skill> GetAllSkills()
        {
            // Returns a new list, so callers can change it without touching the dictionary.
            return skills.Values.ToList<Skill>();
        }

        /// <summary>
        /// clearPrev only matters when the file is missing. In that case every skill is reset to
        /// blank progress and reported to the manager.
        /// </summary>
        public void LoadSkillProgresses(bool clearPrev = false)
        {
            if(!LocalData.FileExists(fileName))
            {
                if(clearPrev)
                {
                    ClearData();
                }
                Debug.Log("No previous data");
                return;
            }
            // An empty file is logged and leaves the current progress as it is.
            string data = LocalData.LoadTextFromFile(fileName);

            if(data != string.Empty)
            {
                // Each list entry is one SkillProgress serialized as JSON.
                JSONList jsonList = JSONList.CreateFromJson(data);

                int count = jsonList.jsonList.Count;

                for(int i = 0; i < jsonList.jsonList.Count; i++)
                {
                    SkillProgress sp = SkillProgress.CreateFromJson(jsonList.jsonList[i]);
                    // Condition needed later for skills not in the manager
                    if(skills.ContainsKey(sp.skillId))
                    {
                        // A saved entry replaces the skill's progress object outright.
                        skills[sp.skillId].SetSkillProgress(sp);
                    }
                }
            } else
            {
                Debug.Log("Couldn't find the file");
            }
        }

        /// <summary>
        /// Writes the progress of every skill as one JSON list, skipping skills whose progress is
        /// null. A failed write is only logged and changes nothing in memory.
        /// </summary>
        public void SaveSkillProgresses()
        {
            JSONList jsonList = new JSONList();
            List<SkillProgress> progresses = new List<SkillProgress>();
        
            foreach(Skill skill in skills.Values)
            {
                SkillProgress sp = skill.GetSkillProgress();
                if(sp != null)
                {
                    progresses.Add(sp);
                }
            }

            jsonList.jsonList = LocalData.ConvertToJSONList<SkillProgress>(progresses);
            string jsonData = JsonUtility.ToJson(jsonList);

            bool success = LocalData.SaveTextToFile(fileName, jsonData);

            if(!success)
            {
                Debug.Log("Saving user data failed");
            }
        }

        /// <summary>
        /// Resets progress in memory only; nothing is saved here.
        /// </summary>
        private void ClearData()
        {
            foreach(Skill skill in skills.Values)
            {
                skill.SetSkillProgress(new SkillProgress());
                GuitarDiaryManager.Instance().SkillProgressed(skill);
            }
        }

        public void SyncWithBackend()
        {
            // Runs when the backend answers. On failure only the response is logged and local data
            // is left untouched.
            BackendManager.Instance().GetSkillProgresses((bool success, BackendManager.ServerResponse response, SkillProgress[] returnObject) => 
            {
                if (success) {
                    foreach (Skill skill in skills.Values) {
                        SkillProgress progress = null;
                        // Linear search for the remote entry with the same skillId; the first
                        // match wins.
                        foreach (SkillProgress fetchedProgress in returnObject) {
                            if (fetchedProgress.skillId == skill.skillId) {
                                progress = fetchedProgress;
                                break;
                            }
                        }
                        // With no remote entry, local progress above zero is uploaded as a new
                        // record, while zero progress stays local only.
                        if (progress == null && skill.GetSkillProgress().progression > 0) 
                        {
                            BackendManager.Instance().CreateSkillProgress(skill.GetSkillProgress(), (bool success2, BackendManager.ServerResponse response2, string returnObject2) => 
                            {
                                Debug.Log("Creating skill progress returned with response: " + response2.ToString());
                            });
                        } 
                        else if (progress != null)
                        {
                            // SyncSkillProgress merges the remote entry into the skill. Status 1
                            // sends the local result back with an update, status 0 tells the
                            // manager the skill changed, and any other value does nothing further.
                            int updated_status = skill.SyncSkillProgress(progress);
                            if (updated_status == 1) 
                            {
                                BackendManager.Instance().UpdateSkillProgress(skill.GetSkillProgress(), (bool success2, BackendManager.ServerResponse response2, string returnObject2) => 
                                {
                                    Debug.Log("Updating skill progress returned with response: " + response2.ToString());
                                });
                            } 
                            else if (updated_status == 0) 
                            {
                                GuitarDiaryManager.Instance().SkillProgressed(skill);
                            }
                        }
                    }
                    // Saved right after the loop, without waiting for the create and update
                    // callbacks, which only log.
                    SaveSkillProgresses();
                }
                else 
                {
                    Debug.Log("Getting skill progresses failed with response: " + response.ToString());
                }
            });
        }

        /// <summary>
        /// Replaces local progress with the remote set. Skills without a remote entry are reset to
        /// blank, every skill is reported to the manager, and the result is saved. On failure
        /// nothing happens.
        /// </summary>
        public void GetSkillProgressesFromBackend()
        {
            BackendManager.Instance().GetSkillProgresses((bool success, BackendManager.ServerResponse response, SkillProgress[] returnObject) => 
            {
                if (success) {
                    foreach (Skill skill in skills.Values) {
                        SkillProgress progress = null;
                        foreach (SkillProgress fetchedProgress in returnObject) {
                            if (fetchedProgress.skillId == skill.skillId) {
                                progress = fetchedProgress;
                                break;
                            }
                        }
                        if (progress == null) 
                        {
                            skill.SetSkillProgress(new SkillProgress());
                        } 
                        else
                        {
                            skill.SetSkillProgress(progress);
                        }
                        GuitarDiaryManager.Instance().SkillProgressed(skill);
                    }
                    SaveSkillProgresses();
                }
            });
        }
	}
}
