// Stand-in for ZenleVia.UnityUtils.Runtime.ActionStacks.Actions.Action (maker's Unity utilities): plain C# base action.
namespace ZenleVia.UnityUtils.Runtime.ActionStacks.Actions
{
    public abstract class Action : IAction
    {
        public abstract bool IsDone { get; }
        public bool IsInitialized { get; private set; }

        public virtual void OnInitialize() => IsInitialized = true;
        public virtual void OnBegin() { }
        public virtual void OnInterrupt() { }
        public virtual void OnFinish() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
    }
}
