/*
 * MonoBehaviour component with no fields or behavior of its own.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class FoliageTileContent : MonoBehaviour
    {
    }
}
