using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Facade for chord matrix that may be used to add listeners for result events. 
/// Use the inspector to set chord matrix reference. 
/// </summary>
public class ChordMatrixFacade : MonoBehaviour
{
    [Header("Options")]
    [SerializeField]
    MatrixDataValue.ExerciseType matrixDataType;

    public MatrixDataValue.ExerciseType MatrixDataType
    {
        get
        {           
            return matrixDataType;
        }
    }

    [Header("Events")]
    public CellEvent onCellSelected;
    public ResultEvent onResult;

    public void OnCellSelected(string chord1, string chord2)
    {
        onCellSelected.Invoke(chord1, chord2);
    }

    public void OnResult(int result, string chord1, string chord2, string chord3)
    {
        onResult.Invoke(result, chord1, chord2, chord3);
    }

    [System.Serializable]
    public class CellEvent : UnityEvent<string, string>
    {
    }

    [System.Serializable]
    public class ResultEvent : UnityEvent<int, string, string, string>
    {
    }

}
