using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common;
using ZenleVia.Util.UniTerminal;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class ProjectilePathTest : MonoBehaviour
    {
        [SerializeField] float testT = 0.5f;
        [Space]
        [SerializeField] int subdivisions = 10;
        [SerializeField] float arcHeight = 5f;

        private ProjectilePath projectilePath;

        private void Start()
        {
            var fromPlanet = GetComponentInParent<NetworkPlanet>();
            var toPlanet = GetComponentInParent<NetworkPlanet>();
            var fromTile = fromPlanet.HexSphere.TilesLookup.PickRandom().Value;
            var toTile = toPlanet.HexSphere.TilesLookup.PickRandom().Value;

            projectilePath = new ProjectilePath(fromPlanet, fromTile, toPlanet, toTile);
        }

        private void Update()
        {
            projectilePath?.UpdatePath();
            projectilePath.WithSubdivisions(subdivisions);
            projectilePath.WithArcHeight(arcHeight);
        }

        private void OnDrawGizmos()
        {
            projectilePath?.DrawPath();

            if (projectilePath != null)
            {
                var pos = projectilePath.SamplePoint(testT);

                Gizmos.color = Color.magenta;
                Gizmos.DrawSphere(pos, 0.5f);
            }
        }

#if UNITY_EDITOR||DEBUG

        [ConsoleCommand("test_projectile_path")]
        void TestProjectilePathCommand(CommandResponseDelegate response, ulong fromPlanetId, ulong toPlanetId)
        {
            var fromPlanet = PlayerManager.Instance.GetPlayerPlanet(fromPlanetId);
            var toPlanet = PlayerManager.Instance.GetPlayerPlanet(toPlanetId);
            var fromTile = fromPlanet.HexSphere.TilesLookup.PickRandom().Value;
            var toTile = toPlanet.HexSphere.TilesLookup.PickRandom().Value;

            projectilePath = new ProjectilePath(fromPlanet, fromTile, toPlanet, toTile);

            response("ProjectilePathTest command executed.", true);
        }

#endif
    }
}
