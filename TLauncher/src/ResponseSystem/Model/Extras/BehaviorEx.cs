/*
 * Window behavior that creates a DragWindow for its window when attached and calls its Detatch
 * when detached, so the drag handling lasts as long as the behavior is attached.
 */
using System.Windows;
using System.Windows.Interactivity;
using ResponseSystem.Model.Extras;
using Behavior = System.Windows.Interactivity.Behavior<System.Windows.Window>;

namespace ResponseSystem.Model.Extras
{
    /// <summary>
    /// Attaches window drag handling to the associated window.
    /// </summary>
    public sealed class BehaviorEx : Behavior
    {
        private ResponseSystem.Model.Extras.DragWindow DragWindow;

        protected override void OnAttached()
        {
            DragWindow = new ResponseSystem.Model.Extras.DragWindow(base.AssociatedObject);
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            // Relies on OnAttached having run, since the field is set only there.
            DragWindow.Detatch();
            base.OnDetaching();
        }
    }
}
