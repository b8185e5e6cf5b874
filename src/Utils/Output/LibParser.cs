using System;
using System.Collections.Generic;
using System.IO;

namespace MSAmanda.Utils.Output
{
    /// <summary>
    /// Reads the [Term] stanzas of an .obo ontology file into term id -> name.
    /// </summary>
    public class LibParser
    {
        /// <summary>
        /// ok is false when the file cannot be read, a term lacks its id or name, or no term is
        /// found.
        /// </summary>
        public Dictionary<string, string> ParseLib(string path, out bool ok)
        {
            var terms = new Dictionary<string, string>();
            ok = true;
            try
            {
                string id = null;
                string name = null;
                var inTerm = false;
                foreach (var rawLine in File.ReadLines(path))
                {
                    var line = rawLine.Trim();
                    if (line.StartsWith("["))
                    {
                        ok &= AddTerm(terms, inTerm, id, name);
                        inTerm = line == "[Term]";
                        id = null;
                        name = null;
                    }
                    else if (line.StartsWith("id:"))
                    {
                        id = line.Substring(3).Trim();
                    }
                    else if (line.StartsWith("name:"))
                    {
                        name = line.Substring(5).Trim();
                    }
                }
                ok &= AddTerm(terms, inTerm, id, name);
                ok &= terms.Count > 0;
            }
            catch (Exception)
            {
                ok = false;
            }
            return terms;
        }

        private static bool AddTerm(Dictionary<string, string> terms, bool inTerm, string id, string name)
        {
            if (!inTerm)
            {
                return true;
            }
            if (id == null || name == null)
            {
                return false;
            }
            terms[id] = name;
            return true;
        }
    }
}
