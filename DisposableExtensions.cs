using System;
using System.Reactive.Disposables;

internal static class DisposableExtensions
{
	private sealed class LabelledDisposable
	{
		public string label;

		public IDisposable inner;

		internal void DisposeInner()
		{
			inner.Dispose();
		}
	}

	public static IDisposable WithLabel(this IDisposable disposable, string label)
	{
		LabelledDisposable obj = new LabelledDisposable
		{
			label = label,
			inner = disposable
		};
		// Only the inner disposable is disposed; the label is stored but never read.
		return Disposable.Create(obj.DisposeInner);
	}
}
