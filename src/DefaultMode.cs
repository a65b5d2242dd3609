/*
 * Action that never reports done, pushed as a player's starting mode.
 */
using ZenleVia.UnityUtils.Runtime.ActionStacks;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using UnityEngine;

namespace ZenleVia.PlanetFactory {
    public class DefaultMode : Action {
        public override bool IsDone => false;
    }
}
