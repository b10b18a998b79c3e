// Stand-in for Unity Addressables' AsyncOperationHandle<T>: a load that has completed by the time it is returned.
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        private readonly Operation operation;

        internal AsyncOperationHandle(TObject result)
        {
            operation = new Operation { result = result, valid = true };
        }

        /// <summary>
        /// The load is already done, so a handler is called as soon as it is added.
        /// </summary>
        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add
            {
                if (IsDone)
                {
                    value(this);
                }
            }
            remove
            {
            }
        }

        public bool IsDone => operation != null;

        public TObject Result => operation == null ? default : operation.result;

        /// <summary>
        /// False for a default handle and once the handle is released.
        /// </summary>
        public bool IsValid() => operation != null && operation.valid;

        internal void Release()
        {
            if (operation != null)
            {
                operation.valid = false;
            }
        }

        private class Operation
        {
            public TObject result;
            public bool valid;
        }
    }
}
