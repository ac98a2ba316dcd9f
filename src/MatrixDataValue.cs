/*
 * Result value for one matrix cell and exercise type.
 */
using UnityEngine;

public class MatrixDataValue
{
	public enum ExerciseType
	{
		OneMinuteExercise,
		BeatExercise
	}

	public ExerciseType m_type;
	public int m_result;
	public string m_row;
	public string m_column;
}
