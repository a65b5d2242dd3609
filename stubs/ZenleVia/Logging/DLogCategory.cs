// Stand-in for ZenleVia.Logging.DLogCategory (maker's logging library): a named log category (the colour is for the editor console; nothing here draws it).
using UnityEngine;

namespace ZenleVia.Logging
{
    public class DLogCategory
    {
        public string Name { get; }

        public DLogCategory(string name, Color textColor)
        {
            Name = name;
        }
    }
}
