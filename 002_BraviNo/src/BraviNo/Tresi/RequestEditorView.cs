/*
 * Adapts a UserControl's Loaded event and curried F# callbacks to each other, and rebuilds code
 * folding on a text area. The attacher and detacher add or remove a RoutedEventHandler, the
 * factory wraps an F# callback as such a handler, and the reinstaller is the step meant to run
 * when the control loads.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Folding;
using Microsoft.FSharp.Core;

namespace BraviNo.Tresi
{
	public static partial class RequestEditorView
	{
		[Serializable]
		internal sealed class LoadedAttacher : FSharpFunc<RoutedEventHandler, Unit>
		{
			public UserControl control;

			internal LoadedAttacher(UserControl control)
			{
				this.control = control;
			}

			public override Unit Invoke(RoutedEventHandler eventDelegate)
			{
				control.Loaded += eventDelegate;
				// F# represents the unit value as null, so returning null completes the function.
				return null;
			}
		}

		[Serializable]
		internal sealed class LoadedDetacher : FSharpFunc<RoutedEventHandler, Unit>
		{
			public UserControl control;

			internal LoadedDetacher(UserControl control)
			{
				this.control = control;
			}

			public override Unit Invoke(RoutedEventHandler eventDelegate)
			{
				// Removal needs the very delegate that was attached; each factory call wraps a new
				// forwarder, so its handler is never equal to an earlier one.
				control.Loaded -= eventDelegate;
				return null;
			}
		}

		[Serializable]
		internal sealed class CallbackForwarder
		{
			public FSharpFunc<object, FSharpFunc<RoutedEventArgs, Unit>> callback;

			public CallbackForwarder(FSharpFunc<object, FSharpFunc<RoutedEventArgs, Unit>> callback)
			{
				this.callback = callback;
			}

			internal void Invoke(object sender, RoutedEventArgs args)
			{
				// InvokeFast applies the curried callback to sender and args in one call.
				FSharpFunc<object, RoutedEventArgs>.InvokeFast<Unit>(callback, sender, args);
			}
		}

		[Serializable]
		internal sealed class RoutedEventHandlerFactory : FSharpFunc<FSharpFunc<object, FSharpFunc<RoutedEventArgs, Unit>>, RoutedEventHandler>
		{
			internal RoutedEventHandlerFactory()
			{
			}

			public override RoutedEventHandler Invoke(FSharpFunc<object, FSharpFunc<RoutedEventArgs, Unit>> callback)
			{
				return new RoutedEventHandler(new CallbackForwarder(callback).Invoke);
			}
		}

		[Serializable]
		internal sealed class FoldingReinstaller : FSharpFunc<RoutedEventArgs, Unit>
		{
			public RequestEditorViewModel ViewModel;
			public TextArea area;

			internal FoldingReinstaller(RequestEditorViewModel viewModel, TextArea area)
			{
				this.ViewModel = viewModel;
				this.area = area;
			}

			public override Unit Invoke(RoutedEventArgs args)
			{
				// Uninstalling the previous manager first means repeated Loaded events leave only
				// one manager attached, and storing the new one lets the next run remove it.
				if (ViewModel.FoldingManager != null)
				{
					FoldingManager.Uninstall(ViewModel.FoldingManager);
				}
				ViewModel.FoldingManager = FoldingManager.Install(area);
				return null;
			}
		}
	}
}
