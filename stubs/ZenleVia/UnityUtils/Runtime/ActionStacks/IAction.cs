// Stand-in for ZenleVia.UnityUtils.Runtime.ActionStacks.IAction (maker's Unity utilities): an entry of an action stack.
namespace ZenleVia.UnityUtils.Runtime.ActionStacks
{
    public interface IAction
    {
        bool IsDone { get; }
        bool IsInitialized { get; }
        void OnInitialize();
        void OnBegin();
        void OnInterrupt();
        void OnFinish();
        void OnUpdate();
        void OnLateUpdate();
    }
}
