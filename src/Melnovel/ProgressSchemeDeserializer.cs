using System;
using System.Collections.Generic;
using Peldevio;
using Peldevio.Serializer;
using SimpleJSON;
using UnityEngine;

namespace Melnovel
{
	/// <summary>
	/// Progress scheme deserializer
	/// </summary>
	public class ProgressSchemeDeserializer : IProgressSchemeDeserializer, IDeserializer<IProgressScheme>
	{
		/// <summary>
		/// Progress scheme implementation
		/// </summary>
		private class ProgressScheme : IProgressScheme
		{
			/// <summary>
			/// Progression
			/// </summary>
			public IList<IProgressSchemeStep> Steps { get; set; }
		}

		/// <summary>
		/// Progress scheme definition
		/// </summary>
		public string SchemeDefinition { get; set; }

		/// <summary>
		/// Walk all steps and their dependencies
		/// </summary>
		/// <param name="success"></param>
		/// <param name="failure"></param>
		/// <param name="progress"></param>
		public void Deserialize(Action<IProgressScheme> success, Action<Exception> failure = null, Action<float> progress = null)
		{
			// Root node
			JSONNode scheme = JSONNode.Parse(SchemeDefinition);

			// Steps
			List<IProgressSchemeStep> steps = new List<IProgressSchemeStep>();

			// Index of steps all over the scheme
			Dictionary<string, BasicStep> uidToStep = new Dictionary<string, BasicStep>();

			try
			{

			// Iterate steps
			foreach (JSONNode stepNode in scheme["steps"].AsArray)
			{
				// Objectify
				BasicStep step = ParseStep(stepNode);

				// Add to step list
				steps.Add(step);
				uidToStep[step.Uid] = step;
			}

			// Assign dependencies walking again
			foreach (JSONNode stepNode in scheme["steps"].AsArray)
			{
				// Assign dependencies for step
				uidToStep[stepNode["uid"]].Dependencies = ParseDependencies(stepNode, uidToStep);
			}
			}
			catch (Exception e)
			{
				if (failure == null)
				{
					throw;
				}
				failure(e);
				return;
			}

			// The full scheme
			if (success != null)
			{
				success(new ProgressScheme {
					Steps = steps
				});
			}
		}

		/// <summary>
		/// Parse list of strings
		/// </summary>
		/// <param name="json"></param>
		/// <returns></returns>
		private IList<string> ParseStrings(JSONNode json)
		{
			// Walk all nodes
			IList<string> strings = new List<string>();
			foreach (JSONNode jsonNode in json.AsArray)
			{
                // Add string value
                strings.Add(jsonNode.Value);
			}
			return strings;
		}

		/// <summary>
		/// Parse dependencies
		/// </summary>
		private IList<IProgressSchemeStep> ParseDependencies(JSONNode json, Dictionary<string, BasicStep> uidToStep)
		{
			// Parse strings, match uids to actual steps
			List<IProgressSchemeStep> dependencies = new List<IProgressSchemeStep>();
			foreach (string uid in ParseStrings(json["dependencies"]))
			{
				dependencies.Add(uidToStep[uid]);
			}

			// Done
			return dependencies;
		}

		/// <summary>
		/// Parse types for steps
		/// </summary>
		/// <param name="json"></param>
		/// <returns></returns>
		private BasicStep ParseStep(JSONNode json)
		{
			// Type
			string type = json["type"].Value;

			// Basic step
			BasicStep step;

			// Switch on type
			switch (type)
			{
				// Stage
				case "melnovel.step.Stage":
					step = new StageStep();
					break;

				case "melnovel.step.CapoExercise":
					step = new CapoExerciseStep
					{
					};
					break;

				case "melnovel.step.ChordBeatExercise":
					step = new ChordBeatExerciseStep
					{
                        RequirementChords = ParseStrings(json["requirementChords"]),
                        OptionalChords = ParseStrings(json["optionalChords"])
					};
					break;

				case "melnovel.step.ChordVideoLesson":
					step = new ChordVideoLessonStep
					{
                        VideoId = json["videoId"],
                        Chords = ParseStrings(json["chords"]),
					};
					break;

				case "melnovel.step.CustomSongExercise":
					step = new CustomSongExerciseStep
					{
						Id = json["songId"],
					};
					break;

				case "melnovel.step.FingerPickingExercise":
					step = new FingerPickingExerciseStep
					{
						Pluck = json["pluckId"],
					};
					break;

				case "melnovel.step.OneMinuteChangesExercise":
					step = new OneMinuteChangesExerciseStep
					{
                        RequirementChords = ParseStrings(json["requirementChords"]),
                        OptionalChords = ParseStrings(json["optionalChords"])
					};
					break;

				case "melnovel.step.SongPlayExercise":
					step = new SongPlayExerciseStep
					{
                        RequirementChords = ParseStrings(json["requirementChords"]),
                        OptionalChords = ParseStrings(json["optionalChords"]),
                        Categories = ParseStrings(json["categories"])
					};
					break;

				case "melnovel.step.StrummingExercise":
					step = new StrummingExerciseStep
					{
						Strum = json["strumId"],
                    };
					break;

				case "melnovel.step.VideoLesson":
					step = new VideoLessonStep
					{
						VideoId = json["videoId"],
					};
					break;

				default:
					throw new IncompatibleStepException();
			}

			// Set common properties
			step.Uid = json["uid"].Value;
			step.Title = json["title"].Value;
			step.Description = json["description"].Value;
			step.Requirements = ParseStrings(json["requirements"]);
            step.RequiredActivityCount = json["requiredActivityCount"].AsInt;

			// Done
			return step;
		}
	}
}
