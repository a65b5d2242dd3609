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

        internal AsyncOperationHandle(TObject result, bool succeeded)
        {
            op = new Operation { result = result, status = succeeded ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed, task = System.Threading.Tasks.Task.FromResult(result) };
        }

        public bool IsValid() => op != null && !op.released;
        public TObject Result => op != null ? op.result : default;
        public AsyncOperationStatus Status => op?.status ?? AsyncOperationStatus.None;
        public Task<TObject> Task => op?.task ?? System.Threading.Tasks.Task.FromResult(default(TObject));
    }
}
