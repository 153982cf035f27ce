// Replacement of LUE's light dialogs: a host control and the call that shows a model's view in
// it. WPF types.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using LUE.Binder;

namespace LUE.Controls
{
    public class LightDialogHost : ContentControl
    {
    }
}

namespace LUE.Dialogs
{
    using LUE.Controls;

    public static class LightDialog
    {
        private static readonly ConditionalWeakTable<LightDialogHost, SemaphoreSlim> shown = new ConditionalWeakTable<LightDialogHost, SemaphoreSlim>();

        /// <summary>
        /// Shows the view named as the model's type less "_Model" (same namespace and assembly) in
        /// the host, with the model as its DataContext, and removes it when the model closes. One
        /// dialog at a time per host: a second call waits until the shown model closes.
        /// </summary>
        public static async Task<T> ShowAsync<T>(LightDialogHost host, T model) where T : DialogModel
        {
            var modelType = model.GetType();
            const string suffix = "_Model";
            var viewType = modelType.FullName.EndsWith(suffix)
                ? modelType.Assembly.GetType(modelType.FullName[..^suffix.Length])
                : null;
            if (viewType == null)
            {
                throw new InvalidOperationException($"No view for {modelType.FullName}");
            }

            var gate = shown.GetValue(host, _ => new SemaphoreSlim(1, 1));
            await gate.WaitAsync().ConfigureAwait(false);
            FrameworkElement view = null;
            try
            {
                await MyApp.InvokeAsync(() =>
                {
                    view = (FrameworkElement)Activator.CreateInstance(viewType);
                    view.DataContext = model;
                    host.Content = view;
                }, DispatcherPriority.Normal).ConfigureAwait(false);
            }
            catch
            {
                gate.Release();
                throw;
            }

            _ = model.WaitCloseAsync().ContinueWith(_ => MyApp.InvokeAsync(() =>
            {
                if (ReferenceEquals(host.Content, view))
                {
                    host.Content = null;
                }
                gate.Release();
            }, DispatcherPriority.Normal));

            return model;
        }
    }
}
