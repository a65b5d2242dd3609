// Stand-in for ZenleVia.UnityUtils.Runtime.ActionStacks.ActionStack (maker's Unity utilities): the component stack of any IAction.
namespace ZenleVia.UnityUtils.Runtime.ActionStacks
{
    public class ActionStack : ActionStackBase<IAction>
    {
    }
}
