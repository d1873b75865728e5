// Stand-in for the host time tracker's WPF views and presentation: only what the parts name.
using System.Windows.Controls;

namespace Finkit.ManicTime.Client.Main.Views
{
    /// <summary>The base of the host's views (the root of the plug-ins' XAML pages).</summary>
    public class ViewControl : UserControl
    {
    }
}

namespace Finkit.ManicTime.Client.Common.Presentation
{
    /// <summary>The host's presentation helpers; the plug-ins import the namespace and call nothing in it.</summary>
    public static class PresentationHelper
    {
    }
}

namespace Finkit.ManicTime.Client.Common.PurchaseModel
{
    /// <summary>The host's purchase state; the plug-ins import the namespace and ask nothing.</summary>
    public static class PurchaseState
    {
    }
}
