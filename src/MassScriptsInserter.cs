/*
 * Holds a source language and object, plus lists of Localize components grouped by condition: all
 * added, shorter than three, empty, with numbers, and with unwanted terms.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine.UI;

public class MassScriptsInserter : MonoBehaviour
{
    public string sourceLanguage;
    public GameObject source;

    public List<Localize> allFieldsAdded = new List<Localize>();
    public List<Localize> fieldsSmallerThan3 = new List<Localize>();
    public List<Localize> emptyFields = new List<Localize>();
    public List<Localize> fieldsContainingNumbers = new List<Localize>();
    public List<Localize> fieldsContainingUnwantedTerms = new List<Localize>();
}
