// Stand-in for UnityEngine.ResourceManagement.AsyncOperations (Addressables package): completed-at-once operation handles.
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct AsyncOperationHandle<TObject>
    {
        internal Operation op;

        internal sealed class Operation
        {
            internal TObject result;
            internal AsyncOperationStatus status;
            internal bool released;
            internal Task<TObject> task;
        }

        // Result and Status are there at once; Task completes in the loop's next continuation pump, as a load never
        // completes inside the call in Unity.
        internal AsyncOperationHandle(TObject result, bool succeeded)
        {
            var tcs = new TaskCompletionSource<TObject>();
            op = new Operation { result = result, status = succeeded ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed, task = tcs.Task };
            EngineLoop.Post(() => tcs.TrySetResult(result));
        }

        public bool IsValid() => op != null && !op.released;
        public TObject Result => op != null ? op.result : default;
        public AsyncOperationStatus Status => op?.status ?? AsyncOperationStatus.None;
        public Task<TObject> Task => op?.task ?? System.Threading.Tasks.Task.FromResult(default(TObject));
    }
}
