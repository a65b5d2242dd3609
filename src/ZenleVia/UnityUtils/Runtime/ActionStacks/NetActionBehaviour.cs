/*
 * Networked base for actions run by an ActionStack. Its lifecycle hooks are empty for subclasses
 * to override, and PushOrExit uses the done and initialized flags to either start the action or
 * finish it.
 */
using ZenleVia.PlanetFactory;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using Unity.Netcode;

using UnityEngine;

namespace ZenleVia.UnityUtils.Runtime.ActionStacks
{
    public abstract class NetActionBehaviour : NetworkBehaviour, IAction
    {
        public virtual bool IsDone { get; protected set; } = false;

        public bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// Overrides must call this base so IsInitialized becomes true. Otherwise PushOrExit keeps
        /// pushing the action instead of finishing it.
        /// </summary>
        public virtual void OnInitialize()
        {
            IsInitialized = true;
        }
        public virtual void OnBegin()
        {
        }
        public virtual void OnInterrupt()
        {
        }
        public virtual void OnFinish()
        {
        }
        public virtual void OnUpdate()
        {
        }
        public virtual void OnLateUpdate()
        {
        }

        public void PushOrExit(ActionStack stack = null)
        {
            if (stack == null)
                stack = PlayerManager.Instance.GetLocalPlayer().ActionStack;

            // A running action is marked done. An action that is uninitialized, or already done,
            // is pushed onto the stack again.
            if (!IsDone && IsInitialized)
                IsDone = true;
            else
                stack.PushAction(this, true);
        }

        public void Exit(ActionStack stack = null)
        {
            if (stack == null)
                stack = PlayerManager.Instance.GetLocalPlayer().ActionStack;

            IsDone = true;
        }
    }
}
