// Stand-in for Simple Localization (Assets.SimpleLocalization.Scripts): the localization table read from a CSV file.
using System;
using System.Collections.Generic;
using System.IO;

namespace Assets.SimpleLocalization.Scripts
{
    /// <summary>Table: first row `Key,EN,EL,...` (one column per language), then one row per key.</summary>
    public static class LocalizationManager
    {
        static readonly Dictionary<string, Dictionary<string, string>> table = new(StringComparer.Ordinal);
        static string language = "EN";
        static bool read;

        public static event Action LocalizationChanged;

        /// <summary>The current language column (a SupportedLanguages name); setting it raises LocalizationChanged.</summary>
        public static string Language
        {
            get => language;
            set { language = value; LocalizationChanged?.Invoke(); }
        }

        /// <summary>Reads the default table: Localization.csv next to the entry program, else next to a game assembly
        /// (StandIn.Engine.Options.GameAssemblies), else in the working folder. Leaves the table empty (keys shown as
        /// they are) when no file is found.</summary>
        public static void Read()
        {
            var dirs = new List<string> { AppContext.BaseDirectory };
            foreach (var a in StandIn.Engine.Options.GameAssemblies) if (!string.IsNullOrEmpty(a.Location)) dirs.Add(Path.GetDirectoryName(a.Location));
            dirs.Add(Directory.GetCurrentDirectory());
            foreach (var dir in dirs)
            {
                string path = Path.Combine(dir, "Localization.csv");
                if (File.Exists(path)) { Read(path); return; }
            }
            table.Clear();
            read = true;
        }

        /// <summary>Reads the table from a CSV file (replacing what was read before).</summary>
        public static void Read(string path)
        {
            var rows = Assets.SimpleLocalization.Csv.Parse(File.ReadAllText(path));
            table.Clear();
            read = true;
            if (rows.Count == 0) return;
            var header = rows[0];
            for (int c = 1; c < header.Count; c++) table[header[c].Trim()] = new Dictionary<string, string>(StringComparer.Ordinal);
            for (int r = 1; r < rows.Count; r++)
            {
                var row = rows[r];
                if (row.Count == 0 || string.IsNullOrWhiteSpace(row[0])) continue;
                for (int c = 1; c < header.Count; c++)
                    table[header[c].Trim()][row[0].Trim()] = c < row.Count ? row[c] : "";
            }
        }

        public static bool HasKey(string key)
        {
            if (!read) Read();
            return key != null && table.TryGetValue(language ?? "", out var words) && words.ContainsKey(key);
        }

        /// <summary>The text of `key` in the current language; the key itself when the key, the language or the text is missing.</summary>
        public static string Localize(string key)
        {
            if (!read) Read();
            if (key != null && table.TryGetValue(language ?? "", out var words) && words.TryGetValue(key, out var text) && text.Length > 0)
                return text;
            return key;
        }

        [StandIn.ModuleInit]
        static void Reset()
        {
            table.Clear();
            read = false;
            language = "EN";
            LocalizationChanged = null;
        }
    }
}

namespace Assets.SimpleLocalization
{
    /// <summary>CSV reader: comma-separated, fields in double quotes may hold commas, newlines and "" (a quote).</summary>
    internal static class Csv
    {
        internal static List<List<string>> Parse(string s)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new System.Text.StringBuilder();
            bool quoted = false, any = false;
            if (s.Length > 0 && s[0] == '\uFEFF') s = s.Substring(1);
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (quoted)
                {
                    if (ch != '"') field.Append(ch);
                    else if (i + 1 < s.Length && s[i + 1] == '"') { field.Append('"'); i++; }
                    else quoted = false;
                }
                else if (ch == '"') { quoted = true; any = true; }
                else if (ch == ',') { row.Add(field.ToString()); field.Clear(); any = true; }
                else if (ch == '\r' || ch == '\n')
                {
                    if (ch == '\r' && i + 1 < s.Length && s[i + 1] == '\n') i++;
                    if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
                    row = new List<string>(); field.Clear(); any = false;
                }
                else { field.Append(ch); any = true; }
            }
            if (any || field.Length > 0) { row.Add(field.ToString()); rows.Add(row); }
            return rows;
        }
    }
}
