// Stand-in for ZenleVia.UnityUtils.Runtime.ActionStacks.ActionStackBase<T> (maker's Unity utilities): a MonoBehaviour running a stack of actions.
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.UnityUtils.Runtime.ActionStacks
{
    /// <summary>
    /// The top action runs each frame. Pushing an action (again) puts it on top: the covered top gets OnInterrupt,
    /// the pushed one OnInitialize (when asked or never initialized) and OnBegin. A top that IsDone, or PopAction(),
    /// is removed with OnFinish and the action below begins again.
    /// </summary>
    public abstract class ActionStackBase<T> : MonoBehaviour where T : class, IAction
    {
        private readonly List<T> actions = new();

        /// <summary>Bottom first; the last entry is the current action.</summary>
        public IReadOnlyList<T> Actions => actions;
        public bool IsEmpty => actions.Count == 0;
        public T CurrentActionTyped => actions.Count > 0 ? actions[^1] : null;
        public IAction CurrentAction => CurrentActionTyped;

        public event System.Action<IAction> OnActionBegun;
        public event System.Action<IAction> OnActionPopped;

        public virtual void PushAction(T action, bool reinitializeAction = true)
        {
            if (action == null) return;
            CurrentActionTyped?.OnInterrupt();
            actions.Remove(action);
            actions.Add(action);
            if (reinitializeAction || !action.IsInitialized) action.OnInitialize();
            Begin(action);
        }

        public void PopAction()
        {
            T top = CurrentActionTyped;
            if (top == null) return;
            actions.RemoveAt(actions.Count - 1);
            top.OnFinish();
            OnActionPopped?.Invoke(top);
            if (CurrentActionTyped != null) Begin(CurrentActionTyped);
        }

        protected virtual void Update()
        {
            while (CurrentActionTyped != null && CurrentActionTyped.IsDone) PopAction();
            CurrentActionTyped?.OnUpdate();
        }

        protected virtual void LateUpdate()
        {
            T top = CurrentActionTyped;
            if (top != null && !top.IsDone) top.OnLateUpdate();
        }

        private void Begin(T action)
        {
            action.OnBegin();
            OnActionBegun?.Invoke(action);
        }
    }
}
