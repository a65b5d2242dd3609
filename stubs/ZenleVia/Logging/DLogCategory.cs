// Stand-in for ZenleVia.Logging.DLogCategory (maker's logging library): a named log category with a text colour.
using UnityEngine;

namespace ZenleVia.Logging
{
    public class DLogCategory
    {
        public string Name { get; }
        public Color TextColor { get; }

        public DLogCategory(string name, Color textColor)
        {
            Name = name;
            TextColor = textColor;
        }
    }
}
