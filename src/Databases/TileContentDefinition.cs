using UnityEngine.Serialization;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Asset wrapper for one TileContentData. FormerlySerializedAs keeps data saved under the old
    /// field name.
    /// </summary>
    [CreateAssetMenu(fileName = "new StructureDefinition", menuName = "PlanetFactory/Definitions/StructureDefinition")]
    public class TileContentDefinition : DatabaseValueWrapper<TileContentData>
    {
        /// <summary>
        /// The serialized data for this tile content type
        /// </summary>
        [FormerlySerializedAs("structureData"), SerializeField] 
        protected TileContentData tileContentData;

        /// <summary>
        /// A reference to the underlying tile content data.
        /// </summary>
        public override TileContentData Value => tileContentData;
    }
}
