namespace App.Dispatch
{
	internal delegate TResult TargetInvoker<TTarget, TResult>(TTarget target, object[] args);
}
