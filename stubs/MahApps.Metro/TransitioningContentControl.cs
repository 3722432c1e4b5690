// Stand-in for MahApps.Metro's TransitioningContentControl: shows its content, without the transition animation.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class TransitioningContentControl : ContentControl
    {
    }
}
