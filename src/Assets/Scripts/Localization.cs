/*
 * Parses a CSV-style localization table and answers text lookups by id and language. Row 0 names
 * the languages from column 1 onward; each later row holds an id followed by one translation per
 * language. Load has to run before Localize, which otherwise finds no languages and returns the id
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class Localization
{
    public static Dictionary<string, Dictionary<string, string>> Languages = new Dictionary<string, Dictionary<string, string>>();
    /// <summary>
    /// Records every id that Localize has successfully resolved.
    /// </summary>
    public static Dictionary<string, bool> TestUsed = new Dictionary<string, bool>();

    /// <summary>
    /// An empty language means the preferred language; an unknown language or id logs a warning and
    /// returns the id itself.
    /// </summary>
    public static string Localize(string id, string language = "")
    {
        if (language == "") {
            language = Prefs.Language;
        }
        if (!Languages.TryGetValue(language, out Dictionary<string, string> lang)) {
            Debug.LogWarning("Invalid language " + language);
            return id;
        }
        if (lang.ContainsKey(id)) {
            TestUsed[id] = true;
            return lang[id];
        }
        else {
            Debug.LogWarning("Invalid id " + id);
            return id;
        }
    }

    public static void Load()
    {
        var text = (Resources.Load("localization") as TextAsset).text.Replace("\r", "");

        int row = 0;
        int column = 0;
        StringBuilder sb = new StringBuilder("", 100);
        bool waitingForEndQuote = false;
        string id = "";
        Languages.Clear();
        List<string> langList = new List<string>();
        // Runs at each unquoted comma or newline to close the current cell. Row 0 registers
        // languages, column 0 sets the row id, and later columns store translations unless the id
        // is "---" or starts with "Store_". A duplicate id is logged and the later value wins.
        System.Action StoreString = () => {
            string str = sb.ToString();
            sb.Clear();
            if (row == 0) {
                if (column > 0) {
                    var dict = new Dictionary<string, string>();
                    langList.Add(str);
                    Languages.Add(str, dict);
                }
            }
            else if (column == 0) {
                id = str;
            }
            else if (id != "---" && !id.StartsWith("Store_")) {
                if (Languages[langList[column - 1]].ContainsKey(id)) Debug.Log("duplicate id " + id);
                Languages[langList[column - 1]][id] = str;
            }
            column++;
        };

        for (int i = 0; i < text.Length; i++) {
            char c = text[i];
            // A newline inside quotes is kept as part of the text instead of ending the row.
            if (c == '\n') {
                if (waitingForEndQuote) {
                    sb.Append(c);
                }
                else {
                    StoreString();
                    row++;
                    column = 0;
                }
            }
            else if (c == '"') {
                // Inside quotes a doubled quote yields one literal quote, so the cell "say ""hi"""
                // becomes say "hi".
                if (waitingForEndQuote && i+1 < text.Length && text[i+1] == '"') {
                    sb.Append('"');
                    i++;
                }
                else
                    waitingForEndQuote = !waitingForEndQuote;
            }
            else if (c == ',') {
                if (waitingForEndQuote)
                    sb.Append(c);
                else
                    StoreString();
            }
            else {
                sb.Append(c);
            }
        }
        // A final cell with no trailing newline is stored here.
        if (waitingForEndQuote) Debug.LogWarning("Last string in the localization file was in quotes at end of file");
        else StoreString();

        // The notes column is removed after parsing; its langList slot stays, so column indices
        // still line up during the parse.
        Languages.Remove("Translation notes");
    }
}
