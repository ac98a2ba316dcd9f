// Stand-in for I2 Localization: language sources keep their terms in memory; Localize components set their text from them.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace I2.Loc
{
    public enum eTransTag_Input { Any, PC, Touch }

    [Serializable]
    public class TermData
    {
        public string Term;
        public string[] Languages = new string[0];

        public string GetTranslation(int idx, eTransTag_Input input = eTransTag_Input.Any)
        {
            return idx >= 0 && idx < Languages.Length ? Languages[idx] : null;
        }
    }

    public class LanguageSource : MonoBehaviour
    {
        public List<string> languages = new List<string>();
        public List<TermData> terms = new List<TermData>();

        void Awake() { LocalizationManager.AddSource(this); }
        void OnDestroy() { LocalizationManager.sources.Remove(this); }

        public bool ContainsTerm(string term) => GetTermData(term) != null;

        public TermData GetTermData(string term) => terms.FirstOrDefault(t => t.Term == term);

        public List<string> GetTermsList(string category = null) =>
            terms.Select(t => t.Term).Where(t => string.IsNullOrEmpty(category) || Category(t) == category).ToList();

        // Terms without a "Category/" prefix are in the "Default" category.
        static string Category(string term)
        {
            int slash = term.LastIndexOf('/');
            return slash < 0 ? "Default" : term.Substring(0, slash);
        }

        public TermData AddTerm(string term)
        {
            var data = GetTermData(term);
            if (data == null)
            {
                data = new TermData { Term = term, Languages = Enumerable.Repeat("", languages.Count).ToArray() };
                terms.Add(data);
            }
            return data;
        }

        public int GetLanguageIndex(string language, bool AllowDiscartingRegion = true, bool SkipDisabled = true)
        {
            int idx = languages.IndexOf(language);
            if (idx < 0 && AllowDiscartingRegion && language != null)
                idx = languages.FindIndex(l => Base(l) == Base(language));
            return idx;
        }

        static string Base(string language)
        {
            int cut = language.IndexOfAny(new[] { '(', '[' });
            return (cut < 0 ? language : language.Substring(0, cut)).Trim();
        }
    }

    public static class LocalizationManager
    {
        internal static readonly List<LanguageSource> sources = new List<LanguageSource>();
        static string currentLanguage;

        internal static void AddSource(LanguageSource source) { if (!sources.Contains(source)) sources.Add(source); }

        // Like the global source that ships with the app, an empty one is there when the scene has none.
        public static List<LanguageSource> Sources
        {
            get
            {
                sources.RemoveAll(s => s == null);
                if (sources.Count == 0)
                {
                    var go = new GameObject("I2Languages") { hideFlags = HideFlags.HideAndDontSave };
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    AddSource(go.AddComponent<LanguageSource>());
                }
                return sources;
            }
        }

        public static string CurrentLanguage
        {
            get { return currentLanguage ?? Sources.SelectMany(s => s.languages).FirstOrDefault() ?? "English"; }
            set
            {
                if (currentLanguage == value) return;
                currentLanguage = value;
                foreach (var localize in UnityEngine.Object.FindObjectsOfType<Localize>()) localize.OnLocalize();
            }
        }

        public static LanguageSource GetSourceContaining(string term, bool fallbackToFirst = true)
        {
            return Sources.FirstOrDefault(s => s.ContainsTerm(term)) ?? (fallbackToFirst ? Sources[0] : null);
        }

        public static TermData GetTermData(string term)
        {
            return Sources.Select(s => s.GetTermData(term)).FirstOrDefault(t => t != null);
        }

        public static List<string> GetTermsList(string category = null)
        {
            return Sources.SelectMany(s => s.GetTermsList(category)).Distinct().ToList();
        }

        internal static string GetTranslation(string term)
        {
            foreach (var source in Sources)
            {
                var data = source.GetTermData(term);
                if (data != null) return data.GetTranslation(source.GetLanguageIndex(CurrentLanguage));
            }
            return null;
        }
    }

    public class Localize : MonoBehaviour
    {
        public enum TermModification { DontModify, ToUpper, ToLower, ToUpperFirst }

        [SerializeField] string mTerm = "";
        public TermModification PrimaryTermModifier = TermModification.DontModify;

        public string Term
        {
            get { return mTerm; }
            set { SetTerm(value); }
        }

        public void SetTerm(string primary)
        {
            mTerm = primary;
            OnLocalize();
        }

        void OnEnable() { OnLocalize(); }

        // Puts the term's translation in the current language into the text component next to it.
        internal void OnLocalize()
        {
            var translation = string.IsNullOrEmpty(mTerm) ? null : LocalizationManager.GetTranslation(mTerm);
            if (string.IsNullOrEmpty(translation)) return;
            switch (PrimaryTermModifier)
            {
                case TermModification.ToUpper: translation = translation.ToUpper(); break;
                case TermModification.ToLower: translation = translation.ToLower(); break;
                case TermModification.ToUpperFirst: translation = char.ToUpper(translation[0]) + translation.Substring(1); break;
            }
            var text = GetComponent<Text>();
            if (text != null) text.text = translation;
            var tmp = GetComponent<TMP_Text>();
            if (tmp != null) tmp.text = translation;
        }
    }

    public class SetLanguage : MonoBehaviour
    {
        public string _Language;

        public void ApplyLanguage()
        {
            if (LocalizationManager.Sources.Any(s => s.GetLanguageIndex(_Language) >= 0)) LocalizationManager.CurrentLanguage = _Language;
        }
    }
}
