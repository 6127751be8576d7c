using System.Collections.Generic;

namespace QuavaVex
{
    /// <summary>
    /// One setting of a settings class, with its value as text.
    /// </summary>
    internal class Ident
    {
        public string Key { get; set; }

        public int Index { get; set; }

        public string Description { get; set; }

        public bool IsList { get; set; }

        public string Value { get; set; }

        public List<string> Values { get; } = new List<string>();
    }
}
