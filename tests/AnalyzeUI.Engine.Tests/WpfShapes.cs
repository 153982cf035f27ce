// Test-only: empty shapes of the WPF members that the library's sources call, so the tests compile
// those sources on plain .NET. Nothing here behaves like WPF: there is never an Application (so
// LUE.MyApp runs inline, as for any caller without one), a Dispatcher is never reached and a
// BitmapImage decodes nothing. PasswordDialog's XAML is not compiled here.
using System;
using System.IO;
using System.Threading.Tasks;

namespace System.Windows
{
    public class Application
    {
        public static Application Current => null;

        public Threading.Dispatcher Dispatcher => null;
    }

    public class FrameworkElement
    {
        public object DataContext { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class UserControl : ContentControl
    {
    }
}

namespace System.Windows.Threading
{
    public enum DispatcherPriority
    {
        Background = 4,
        Normal = 9
    }

    public class DispatcherOperation
    {
        public Task Task => null;
    }

    public class Dispatcher
    {
        public bool CheckAccess() => default;

        public T Invoke<T>(Func<T> func, DispatcherPriority priority) => default;

        public DispatcherOperation InvokeAsync(Action action, DispatcherPriority priority) => null;
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCacheOption
    {
        OnLoad = 1
    }

    public class BitmapImage
    {
        public BitmapCacheOption CacheOption { get; set; }
        public Uri UriSource { get; set; }
        public Stream StreamSource { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        public void Freeze()
        {
        }
    }
}

namespace AnalyzeUI.Engine.Views
{
    public partial class PasswordDialog
    {
        private void InitializeComponent()
        {
        }
    }
}
