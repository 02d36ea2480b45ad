/*
 * Binds one target object to a callback so later calls supply only arguments, and the callback
 * receives that same target every time.
 */
namespace App.Dispatch
{
    internal class BoundInvoker
    {
        private readonly object boundTarget;

        private readonly TargetInvoker<object, object> invoker;

        public BoundInvoker(object target,
            TargetInvoker<object, object> callback)
        {
            // Neither value is null-checked, so a null callback only fails when Call runs.
            boundTarget = target;
            invoker = callback;
        }

        /// <summary>
        /// @target this 指向的对象
        /// @args 绑定的回调的参数
        /// </summary>
        public object Call(params object[] args)
        {
            return invoker.Invoke(boundTarget, args);
        }
    }
}
