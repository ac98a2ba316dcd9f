/*
 * Builds a triangular grid of chord-pair cells from m_horizontalLabels and colors each cell by its
 * stored score. Scores are saved per exercise type as JSON through LocalData. Awake loads the
 * scores under "row,column" keys. GenerateGrid then creates labels, columns and cells, registers
 * each cell with facade.OnCellSelected, and adds a zero score for each pair with no stored data.
 * OnEnable locks cells whose chords are not available from MelnovelLessonManager and highlights a
 * low-scoring cell. UpdateCell stores a result for a pair given in either order, recolors the
 * cell, reports it through the facade and saves. Pairs with no cell are recorded as lesson manager
 * profile entries instead.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Everything about the chord matrix is localized in here. When you create a new
/// ChordMatrix in the scene it will shown all chords that have been aquired in the game this far.
/// Use the Facade to get results about the matrix.
/// </summary>
public class ChordMatrix : MonoBehaviour
{
  
    /// <summary>
    /// Supplies the exercise type that names the save file and receives cell and result callbacks;
    /// Awake reads it, so it must be assigned in the inspector.
    /// </summary>
    [Header("Facade")]
    [SerializeField]
    ChordMatrixFacade facade;

    [Header("Prefabs")]
    public GameObject m_columnPrefab;
    public GameObject m_cellPrefab;
    public GameObject m_labelPrefab;

    [Header("References")]
    public GameObject m_horizontalLabelRef;
    public GameObject m_verticalLabelRef;
    public GameObject m_matrixRows;

    /// <summary>
    /// SetCellColor checks the thresholds from the highest down, so they are expected to satisfy
    /// excellent &gt;= good &gt;= medium.
    /// </summary>
    public Color m_badColor, m_badTextColor;

    public int m_thresholdMedium;
    public Color m_mediumColor, m_mediumTextColor;

    public int m_thresholdGood;
    public Color m_goodColor, m_goodTextColor;

    public int m_thresholdExcellent;
    public Color m_excellentColor, m_excellentTextColor;

    public Color m_notDoneColor, m_lockedColor;

    [Tooltip("With only horizontal labels set, they are copied to vertical labels too")]
    public List<string> m_horizontalLabels;
    /// <summary>
    /// Keys are built by GetId as "row,column" and match the keys of m_matrixCells.
    /// </summary>
    public Dictionary<string, MatrixDataValue> m_matrixValues;
    public Dictionary<string, GameObject> m_matrixCells;

    [Header("Options")]
    public int m_highlightThreshold = 20;

    void Awake()
    {
        // Data must be loaded before the grid is built, because GenerateGrid colors cells from it
        // and adds missing entries to it.
        m_matrixValues = LoadMatrixData();
        GenerateGrid();       
    }

    public void ResetData()
    {
        // Only the displayed cells are cleared to "X"; m_matrixValues keeps its scores.
        // CheckLockStates then reapplies the locked color.
        if (m_matrixCells != null && m_matrixCells.Count > 0)
        {
            foreach (GameObject cell in m_matrixCells.Values)
            {
                MatrixCellInfo info = cell.GetComponent<MatrixCellInfo>();
                info.SetValue("X");
                info.SetColors(m_notDoneColor, m_badTextColor);
            }
        }
        CheckLockStates();

    }

    /// <summary>
    /// Instantiates the grid according to the labels that are set.
    /// Will also instantiate the references in the Cell Info that were missing from the prefab.
    /// </summary>
    void GenerateGrid()
    {
        m_matrixCells = new Dictionary<string, GameObject>();
        float matrixWidth = m_matrixRows.transform.GetComponent<RectTransform>().rect.width;
        // Each column gets the width divided by the label count minus one. Example: 5 labels
        // across 400 units gives 100 per column.
        float columnSize = matrixWidth / (m_horizontalLabels.Count - 1);

        // Horizontal label texts take indices 0 to n-2 and vertical ones 1 to n-1. For labels
        // A,B,C,D, that gives A,B,C across and B,C,D down.
        for (int i = 1; i < m_horizontalLabels.Count; i++)
        {        
            GameObject horizontalLabel = Instantiate(m_labelPrefab);
            horizontalLabel.GetComponent<Text>().text = m_horizontalLabels[i - 1];
            horizontalLabel.GetComponent<LayoutElement>().preferredWidth = columnSize;
            horizontalLabel.transform.SetParent(m_horizontalLabelRef.transform, false);

            GameObject verticalLabel = Instantiate(m_labelPrefab);
            verticalLabel.GetComponent<Text>().text = m_horizontalLabels[i];
            verticalLabel.transform.SetParent(m_verticalLabelRef.transform, false);
        }

        for (int i = 1; i < m_horizontalLabels.Count; i++)
        {
            string horizontal = m_horizontalLabels[i];           
            GameObject column = Instantiate(m_columnPrefab);
            column.name = horizontal + "Columns";
            column.transform.SetParent(m_matrixRows.transform, false);
            // Column i holds one cell for each earlier label, so every unordered pair appears once
            // and the diagonal is skipped. For A,B,C: column B holds A_B and column C holds A_C
            // and B_C, for n(n-1)/2 cells in total.
            for (int j = 0; j < i; j++)
            {                
                string vertical = m_horizontalLabels[j];
                GameObject cell = Instantiate(m_cellPrefab);
                cell.name = vertical + "_" + horizontal + "Cell";
                cell.transform.SetParent(column.transform, false);
                cell.GetComponent<LayoutElement>().preferredWidth = columnSize;
                // create actual element and save in dict
                string cellId = GetId(vertical, horizontal);
                cell.GetComponent<MatrixCellInfo>().SetIdentifier(cellId, facade.OnCellSelected);
                // Dictionary.Add throws on a duplicate key, so the labels must be distinct.
                m_matrixCells.Add(cellId, cell);
            
                MatrixDataValue value = null;
                if (!m_matrixValues.TryGetValue(cellId, out value))
                {
                    cell.GetComponent<MatrixCellInfo>().SetColors(m_notDoneColor, m_badTextColor);
                    // Missing pairs get a result of 0, so m_matrixValues covers every cell; these
                    // entries are written to disk on the next SaveMatrixData.
                    m_matrixValues.Add(cellId, CreateDataElement(facade.MatrixDataType, 0, vertical, horizontal));
                }
                else
                {
                    SetCellColor(value.m_result, cellId);
                }

            }
        }
    }

    void OnEnable()
    {
        // Locks are refreshed on each enable because the available chords can change between
        // enables.
        CheckLockStates();
        HighlightFirstElement();
    }

    void HighlightFirstElement()
    {
        if (m_matrixValues != null && m_matrixCells != null && m_matrixValues.Count > 0)
        {
            // The loop stops at the first entry below the threshold in dictionary enumeration
            // order. If that cell is locked, nothing is highlighted.
            foreach (var element in m_matrixValues)
            {
                if (element.Value.m_result < m_highlightThreshold)
                {
                    if (m_matrixCells[element.Key] != null && !m_matrixCells[element.Key].GetComponent<MatrixCellInfo>().Locked)
                    {
                        Highlighter.HighlighterOptions options = new Highlighter.HighlighterOptions();
                        options.timeToShow = 1;
                        options.stayOnTopOfAll = true;
                        Highlighter.ShowHighlight(m_matrixCells[element.Key].GetComponent<RectTransform>(), options);
                    }
                    break;
                }
            }
        }
    }

    void CheckLockStates()
    {
        // A cell is locked if any of its chords is missing from the available list.
        List<string> availableChords = MelnovelLessonManager.Instance().AvailableChords;

        foreach (string key in m_matrixCells.Keys)
        {
            bool toBeLocked = false;
            string[] chords = GetChords(key);
            MatrixCellInfo info = m_matrixCells[key].GetComponent<MatrixCellInfo>();
            for (int i = 0; i < chords.Length; i++)
            {
                if (!availableChords.Contains(chords[i]))
                {
                    toBeLocked = true;
                }
            }
            if (toBeLocked)
            {
                // The color is only changed when the cell is being locked.
                info.SetColors(m_lockedColor, m_badTextColor);
            }
            info.LockState(toBeLocked);
        }      
    }

    string[] GetChords(string Id)
    {
        // For example, "C,G" gives ["C","G"].
        return Id.Split(',');
    }

    string GetId(string row, string column)
    {
        return row + "," + column;
    }

    /// <summary>
    /// Get cell by row and column, don't care about which is first. Will log error if cell is not instantiated.
    /// </summary>
    /// <param name="row"></param>
    /// <param name="column"></param>
    /// <returns></returns>
    GameObject GetCellById(string row, string column)
    {
        // Each pair is stored in only one order, so both orders are tried.
        string cellId1 = GetId(row, column);
        if (m_matrixCells.ContainsKey(cellId1))
        {
            return m_matrixCells[cellId1];
        }
        string cellId2 = GetId(column, row);
        if (m_matrixCells.ContainsKey(cellId2))
        {
            return m_matrixCells[cellId2];
        }
        Debug.LogError("Didn't find cell for " + row + " and " + column);
        return null;
    }

    /// <summary>
    /// Based on the given value and given thresholds sets the cell color and pushes it forward to MatrixCellInfo to set the color of text to contrast the cell color.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="cellId"></param>
    void SetCellColor(int value, string cellId)
    {
        GameObject matrixCell = m_matrixCells[cellId];
        MatrixCellInfo cellInfo = matrixCell.GetComponent<MatrixCellInfo>();
        cellInfo.SetValue(value.ToString());

        // With medium 30, good 60 and excellent 90: a score of 75 gets good colors, 10 gets bad
        // colors, and 0 or less gets the not-done colors.
        if (value >= m_thresholdExcellent)
        {
            cellInfo.SetColors(m_excellentColor, m_excellentTextColor);
        }
        else if (value >= m_thresholdGood)
        {
            cellInfo.SetColors(m_goodColor, m_goodTextColor);
        }
        else if (value >= m_thresholdMedium)
        {
            cellInfo.SetColors(m_mediumColor, m_mediumTextColor);
        }
        else if (value > 0 && value < m_thresholdMedium)
        {
            cellInfo.SetColors(m_badColor, m_badTextColor);
        }
        else
        {
            cellInfo.SetColors(m_notDoneColor, m_badTextColor);
        }
    }

    MatrixDataValue CreateDataElement(MatrixDataValue.ExerciseType type, int amount, string row, string column)
    {

        return new MatrixDataValue
        {
            m_type = type,
            m_result = amount,
            m_row = row,
            m_column = column
        };
    }
    /// <summary>
    /// Used to run the method passed from the instantiator.
    /// </summary>
    /// <param name="chord1"></param>
    /// <param name="chord2"></param>
    public void InvokeCell(string chord1, string chord2)
    {
        GameObject cell = GetCellById(chord1, chord2);
        if (cell != null)
        {
            cell.GetComponent<MatrixCellInfo>().RunMethod();
        }
        else
        {
            Debug.LogError("No cell in : " + chord1 + ", " + chord2);
        }
    }

    public void UpdateCell(int amount, string chord1, string chord2, string chord3)
    {
        // If the object was never active, activating it runs Awake and OnEnable first, so
        // m_matrixValues exists before the lookup.
        gameObject.SetActive(true);
        MatrixDataValue value = null;

        string cellId = GetId(chord1, chord2);
        bool success = true;
        // Tries chord1,chord2 first and then the reverse order.
        if (!m_matrixValues.TryGetValue(cellId, out value))
        {
            cellId = GetId(chord2, chord1);
            if (!m_matrixValues.TryGetValue(cellId, out value))
            {
                success = false;
            }
        }

        if (success)
        {
            // The stored result is replaced, not added to.
            value.m_result = amount;
            SetCellColor(amount, cellId);
            facade.OnResult(amount, chord1, chord2, chord3);

            SaveMatrixData();
        }
        else
        {
            // A pair with no cell is still reported to the facade and is then recorded as a
            // profile entry instead of a matrix score.
            facade.OnResult(amount, chord1, chord2, chord3);
            Debug.LogWarning("Should update Melnovel Adv Log");
            // Our cell id was mixed up during MelnovelLesson integration so starts to be a madness, this happens when we get 
            // a result from the 1 Min changes so we have to handle that here..
            string entryId;
            // A third chord of "OMC" selects a one-minute-changes entry and is dropped from the
            // id. For example, C, G, "OMC" gives "C_G".
            bool xyExercise = (chord3 == "OMC");
            if (xyExercise)
            {
                chord3 = string.Empty;
                entryId = chord1 + "_" + chord2;
                MelnovelLessonManager.Instance().VerifyProfileEntry(new Advanced1MinuteChanges(entryId, 1, amount, DateTime.Now.ToString()));
            }
            else
            {
                // For example, C, G, Am gives "C_G_Am", and C, G with an empty third chord gives
                // "C_G".
                entryId = (chord3 != string.Empty) ? chord1 + "_" + chord2 + "_" + chord3 : chord1 + "_" + chord2;
                MelnovelLessonManager.Instance().VerifyProfileEntry(new AdvancedBeatExercise(entryId, 1, amount, DateTime.Now.ToString()));
            }       

           
        }
    }

    public int GetResultForCell(string firstValue, string secondValue)
    {
        // The values are null until Awake has run.
        if (m_matrixValues == null)
        {
            Debug.LogError("Values were null, returning 0.");
            return 0;
        }
        string cellId1 = GetId(firstValue, secondValue);
        MatrixDataValue value;
        // On a miss, TryGetValue leaves value null, which leads to trying the reversed order.
        m_matrixValues.TryGetValue(cellId1, out value);

        if (value != null)
        {
            return value.m_result;
        }
        else
        {
            string cellId2 = GetId(secondValue, firstValue);
            m_matrixValues.TryGetValue(cellId2, out value);
            if (value != null)
            {
                return value.m_result;
            }
            else
            {
                // An unknown pair returns 0, the same as a pair not yet done.
                return 0;
            }
        }
    }

    Dictionary<string, MatrixDataValue> LoadMatrixData()
    {
        Dictionary<string, MatrixDataValue> matrixDatas = new Dictionary<string, MatrixDataValue>();

        Debug.Log("Trying to load data from: " + System.Enum.GetName(typeof(MatrixDataValue.ExerciseType), facade.MatrixDataType));
        // The file name is the enum name of the facade's exercise type, so each type keeps its own
        // save.
        if (LocalData.FileExists(System.Enum.GetName(typeof(MatrixDataValue.ExerciseType), facade.MatrixDataType)))
        {
            string jsonString = LocalData.LoadTextFromFile(System.Enum.GetName(typeof(MatrixDataValue.ExerciseType), facade.MatrixDataType));
            // An empty file gives an empty dictionary, and GenerateGrid then fills every pair with
            // 0.
            if (jsonString != string.Empty)
            {
                JSONList jsonList = JSONList.CreateFromJson(jsonString);
                List<MatrixDataValue> values = LocalData.ReadJSONListToListObjects<MatrixDataValue>(jsonList);
                foreach (MatrixDataValue value in values)
                {
                    // Dictionary.Add throws if the file holds the same row and column twice.
                    matrixDatas.Add(GetId(value.m_row, value.m_column), value);
                }
            }
        }

        return matrixDatas;
    }

    void SaveMatrixData()
    {
        List<MatrixDataValue> values = new List<MatrixDataValue>();
        // Every entry is written, including the zero placeholders added by GenerateGrid.
        foreach (var id in m_matrixValues.Keys)
        {            
            values.Add(m_matrixValues[id]);
        }
        string jsonString = JsonUtility.ToJson(new JSONList { jsonList = LocalData.ConvertToJSONList<MatrixDataValue>(values) });
        bool success = LocalData.SaveTextToFile(System.Enum.GetName(typeof(MatrixDataValue.ExerciseType), facade.MatrixDataType), jsonString);
        if (!success)
        {
            // A failed save is only logged; the in-memory values stay updated.
            Debug.Log("Saving matrix data failed.");
        }
    }

}
