/*
 * Runs a Unity panel for editing the player's guitar make, model and photo. Start fills both
 * dropdowns from the GuitarDiaryManager singleton, makes a change of make rebuild the model list,
 * and subscribes to the manager's make, model and image events; OnDestroy removes those
 * subscriptions. A photo taken in the panel is only previewed until CommitChanges pushes the make,
 * model and photo to the manager, logs an analytics event and invokes onDismiss. CancelChanges
 * reloads from the manager instead. IndexOf appends any stored value that is missing from a
 * dropdown, so a saved make or model can always be shown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class GuitarEditor : MonoBehaviour
{
    /// <summary>
    /// Used as the fallback when no make is stored, and always added as the last make option.
    /// </summary>
    public static String OtherMakeOptionText = "Other";
    public static String OtherModelOptionText = "Other";

    /// <summary>
    /// One list object shared by almost every make below, so changing it changes the models offered
    /// for all of them.
    /// </summary>
    private static List<string> defaultModelList = new List<string>
    {
        "Acoustic",
        "Electric",
        "Classical Nylon",
        "Electric 12 String",
        "Acoustic 12 String",
        "Electro-acoustic",
        "Mini Acoustic",
    };
    /// <summary>
    /// Its keys fill the make dropdown in the dictionary's enumeration order; "Other" is not a key
    /// and is added separately.
    /// </summary>
    public static Dictionary<string, List<string>> makeToModelList = new Dictionary<string, List<string>>
    {
        {"Alvarez", defaultModelList},
        {"Ashton", defaultModelList},
        {"Breedlove", defaultModelList},
        {"Brunswick", defaultModelList},
        {"Cort", defaultModelList},
        {"Crafter", defaultModelList},
        {"Daisy Rock", defaultModelList},
        {"Dean", defaultModelList},
        {"Encore", defaultModelList},
        {"Epiphone", defaultModelList},
        {"Esteban", defaultModelList},
        {"Fender", defaultModelList},
        {"First Act", defaultModelList},
        {"Fort", defaultModelList},
        {"Gibson", defaultModelList},
        {"Godin", defaultModelList},
        {"Gretsch", defaultModelList},
        {"Guild", defaultModelList},
        {"Hagström", defaultModelList},
        {"Harmony", defaultModelList},
        {"Hohner", defaultModelList},
        {"Horner", defaultModelList},
        {"Indiana", defaultModelList},
        {"Ibanez", defaultModelList},
        {"Jackson", defaultModelList},
        {
            "Solnetor", new List<string>
            {
                "+",
                "1st Gen"
            }
        },
        {"Jasmine", defaultModelList},
        {"Johnson", defaultModelList},
        {"Keith Urban", defaultModelList},
        {"LAG", defaultModelList},
        {"Luna", defaultModelList},
        {"Martin", defaultModelList},
        {"Martin Smith", defaultModelList},
        {"Martinez", defaultModelList},
        {"Maton", defaultModelList},
        {"Mitchell", defaultModelList},
        {"Norman", defaultModelList},
        {"Ovation", defaultModelList},
        {"Peavey", defaultModelList},
        {"PRS", defaultModelList},
        {"Rogue", defaultModelList},
        {"Samick", defaultModelList},
        {"Schecter", defaultModelList},
        {"Seagull", defaultModelList},
        {"Sigma", defaultModelList},
        {"Silvertone", defaultModelList},
        {"Spectrum", defaultModelList},
        {"Squier", defaultModelList},
        {"Stagg", defaultModelList},
        {"Takamine", defaultModelList},
        {"Tanglewood", defaultModelList},
        {"Taylor", defaultModelList},
        {"Valencia", defaultModelList},
        {"Vintage", defaultModelList},
        {"Walden", defaultModelList},
        {"Washburn", defaultModelList},
        {"Yamaha", defaultModelList},
    };


    public Dropdown makeDropdown;
    public Dropdown modelDropdown;
    public RawImage guitarImage;
    public GameObject takePicText;
    public UnityEvent onDismiss;
    /// <summary>
    /// A photo taken but not yet committed; null means there is nothing new to save.
    /// </summary>
    private Texture2D guitarTexture = null;
    public Texture2D defaultGuitarImage;


    // Use this for initialization
    void Start()
    {
        Reset();

        // Choosing a make rebuilds the model list and selects Other, since the previous model may
        // not exist under the new make.
        makeDropdown.onValueChanged.AddListener(delegate (int index)
        {
            PopulateModelDropdown(makeDropdown.options[index].text);
            this.SelectModel(GuitarEditor.OtherModelOptionText);
        });

        modelDropdown.onValueChanged.AddListener(delegate (int index)
        {
        });

        // These subscriptions keep the dropdowns and the preview in step when the manager's values
        // change from elsewhere, for example after a backend load.
        GuitarDiaryManager.Instance().onGuitarMakeChanged += OnGuitarMakeChanged;

        GuitarDiaryManager.Instance().onGuitarModelChanged += OnGuitarModelChanged;

        GuitarDiaryManager.Instance().onGuitarImageChanged += OnGuitarImageChanged;
    }

    void OnDestroy()
    {
        // Removes the handlers so the long-lived singleton does not keep calling into a destroyed
        // component.
        GuitarDiaryManager.Instance().onGuitarMakeChanged -= OnGuitarMakeChanged;
        GuitarDiaryManager.Instance().onGuitarModelChanged -= OnGuitarModelChanged;
        GuitarDiaryManager.Instance().onGuitarImageChanged -= OnGuitarImageChanged;
    }

    private void OnGuitarMakeChanged(string make)
    {
        // Setting value through Unity's Dropdown fires onValueChanged when the index changes, and
        // the listener from Start then also rebuilds the models and selects Other; the next line
        // rebuilds the models again for this make.
        makeDropdown.value = IndexOf(make, makeDropdown);
        PopulateModelDropdown(make);
    }

    private void OnGuitarModelChanged(string model)
    {
        // The model event follows the make event during a commit, so it restores the model that
        // the make listener reset to Other.
        modelDropdown.value = IndexOf(model, modelDropdown);
    }

    private void OnGuitarImageChanged(Texture2D img)
    {
        // This also SHOULD update the image when it gets updated elsewhere.
        if (img != null)
        {
            guitarImage.texture = img;
            this.takePicText.SetActive(false);
        }
        else
        {
            guitarImage.texture = defaultGuitarImage;
            this.takePicText.SetActive(true);
        }
    }

    // Set up the fields with the user or default values
    private void Reset()
    {
        // A null make falls back to "Other", and a null model likewise; GetGuitarMake is called
        // twice, once to test and once to use.
        var make = GuitarDiaryManager.Instance().GetGuitarMake()!=null ? 
            GuitarDiaryManager.Instance().GetGuitarMake() : GuitarEditor.OtherMakeOptionText;
        
        var model = GuitarDiaryManager.Instance().GetGuitarModel() != null ?
            GuitarDiaryManager.Instance().GetGuitarModel() : GuitarEditor.OtherModelOptionText;


        // The makes must be filled before IndexOf searches them, and the models must be built for
        // this make before the model lookup.
        PopulateMakeDropdown();
        PopulateModelDropdown(make);
        // The make is selected before the model because, once Start's listener exists, changing
        // the make index rebuilds the models and resets them to Other; selecting the model
        // afterwards keeps the stored model.
        makeDropdown.value = IndexOf(make, makeDropdown);
        modelDropdown.value = IndexOf(model, modelDropdown);

        // The preview shows the saved photo if there is one; otherwise it shows the default image
        // together with the take-a-picture prompt.
        var img = GuitarDiaryManager.Instance().GetGuitarImage();
        if (img != null)
        {
            guitarImage.texture = img;

            this.takePicText.SetActive(false);
        }
        else
        {
            guitarImage.texture = defaultGuitarImage;
            // No saved image, so show the prompt to take one.
            this.takePicText.SetActive(true);
        }

        // We don't keep track of the photo taken for this instrument after we
        // leave it which is fine.
        // We could theoretically keep track of it in the DataManager but then there's
        // the weird case where you have a guitar and I have a photo for it and we log
        // back into the same account and your photo would display because I took it
        // for you.
        guitarTexture = null;
    }

    public void CommitChanges()
    {
        // Both texts are read before any set call, because SetGuitarMake raises
        // onGuitarMakeChanged, and this editor's handler then rebuilds the model dropdown.
        var make = makeDropdown.options[makeDropdown.value].text;
        var model = modelDropdown.options[modelDropdown.value].text;

        GuitarDiaryManager.Instance().SetGuitarMake(make);
        GuitarDiaryManager.Instance().SetGuitarModel(model);

        bool tookPicture = false;
        if (guitarTexture != null)
        {
            // Only a photo taken in this session is saved; without one, the stored image is left
            // untouched.
            GuitarDiaryManager.Instance().SetGuitarImage(guitarTexture);

            // Only commit the image once.
            guitarTexture = null;
            tookPicture = true;
        }

        // Logs the "SavedGuitarData" event with the chosen make and model and a "yes" or "no" flag
        // for a new photo.
        MellevelAnalytics.Instance().MixpanelLogEvent("SavedGuitarData",
            new Dictionary<string, object>
            {
                {"make", make},
                {"model", model},
                {"tookPicture", tookPicture ? "yes" : "no"}
            });

        onDismiss.Invoke();
    }

    public void CancelChanges()
    {
        // Reset also clears guitarTexture, so a photo that was never committed is thrown away.
        this.Reset();

        onDismiss.Invoke();
    }

    /// <summary>
    /// Only stages and previews the photo; nothing reaches the manager until CommitChanges. Passing
    /// null restores the default image and the prompt.
    /// </summary>
    public void SetGuitarImage(Texture2D texture)
    {
        guitarTexture = texture;
        if (texture != null)
        {
            guitarImage.texture = texture;
            this.takePicText.SetActive(false);
        }
        else
        {
            guitarImage.texture = defaultGuitarImage;
            this.takePicText.SetActive(true);
        }
    }

    private void SelectModel(string model)
    {
        modelDropdown.value = IndexOf(model, modelDropdown);
    }

    private void PopulateMakeDropdown()
    {
        // Clearing first prevents duplicate options when Reset runs again from CancelChanges.
        makeDropdown.ClearOptions();

        List<Dropdown.OptionData> items = new List<Dropdown.OptionData>();
        foreach (string make in makeToModelList.Keys)
        {
            items.Add(new Dropdown.OptionData(make));
        }

        // Add the other make option at all times.
        items.Add(new Dropdown.OptionData(GuitarEditor.OtherMakeOptionText));

        makeDropdown.AddOptions(items);
    }

    /// <summary>
    /// An empty, unknown or "Other" make yields only the Other option; a make mapped to the shared
    /// default list yields its 7 models plus Other, 8 options in all.
    /// </summary>
    private void PopulateModelDropdown(string make)
    {
        modelDropdown.ClearOptions();

        // Populate the other options initially.
        List<Dropdown.OptionData> items = new List<Dropdown.OptionData>();

        if (!String.IsNullOrEmpty(make) &&
            makeToModelList.ContainsKey(make) &&
            !make.Equals(GuitarEditor.OtherMakeOptionText))
        {
            foreach (string model in makeToModelList[make])
            {
                items.Add(new Dropdown.OptionData(model));
            }
        }
        // Always add the other option for now.
        items.Add(new Dropdown.OptionData(GuitarEditor.OtherModelOptionText));

        modelDropdown.AddOptions(items);
    }

    /// <summary>
    /// Does a linear, case-sensitive search by option text and returns the first match. A null or
    /// empty option falls back to looking up "Other". Any other unmatched text is appended to the
    /// dropdown, and its new last index is returned; e.g. "Bass" against 8 options is added and 8
    /// is returned.
    /// </summary>
    private int IndexOf(string option, Dropdown dropdown)
    {
        for (int i = 0; i < dropdown.options.Count; ++i)
        {
            if (dropdown.options[i].text.Equals(option))
            {
                return i;
            }
        }

        // Couldn't find one so use other.
        if (string.IsNullOrEmpty(option))
        { 
            // If "Other" is missing too, the recursive call appends it, because "Other" is not
            // empty, so the recursion stops after one level.
            return IndexOf("Other", dropdown);
        }

        // If still can't find one, just add the option and say that the
        // index is the greatest one.
        var toAdd = new List<string>();
        toAdd.Add(option);
        dropdown.AddOptions(toAdd);

        return dropdown.options.Count - 1;
    }
}
