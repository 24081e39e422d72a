/*
 * Attached properties that let a PasswordBox's password take part in data binding. Setting
 * BindPassword to true subscribes HandlePasswordChanged to the box, which copies typed text into
 * BoundPassword. A change to BoundPassword from a binding is written back into the box only while
 * BindPassword is true. The private UpdatingPassword flag marks changes that started in the box,
 * so they are not written back. The handler is also detached while the box is set, so the box's
 * own event cannot copy the value again.
 */
namespace ResponseSystem.Model.Helpers
{
    using System.Windows;
    using System.Windows.Controls;

    public static class PasswordBoxAssistant
    {
        public static readonly DependencyProperty BoundPassword =
            DependencyProperty.RegisterAttached(na.nu.MB(), typeof (string), typeof (PasswordBoxAssistant),
                new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        public static readonly DependencyProperty BindPassword = DependencyProperty.RegisterAttached(na.nu.Mb(),
            typeof (bool), typeof (PasswordBoxAssistant), new PropertyMetadata(false, OnBindPasswordChanged));

        private static readonly DependencyProperty UpdatingPassword =
            DependencyProperty.RegisterAttached(na.nu.MC(), typeof (bool), typeof (PasswordBoxAssistant),
                new PropertyMetadata(false));

        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = d as PasswordBox;

            // only handle this event when the property is attached to a PasswordBox
            // and when the BindPassword attached property has been set to true
            if (box == null || !GetBindPassword(d))
            {
                return;
            }

            // avoid recursive updating by ignoring the box's changed event
            box.PasswordChanged -= HandlePasswordChanged;

            var newPassword = (string) e.NewValue;

            // When the change came from HandlePasswordChanged, the box already holds this value,
            // so it is not assigned again.
            if (!GetUpdatingPassword(box))
            {
                box.Password = newPassword;
            }

            // BindPassword is known to be true here, so re-adding restores exactly the one
            // subscription made by OnBindPasswordChanged.
            box.PasswordChanged += HandlePasswordChanged;
        }

        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            // when the BindPassword attached property is set on a PasswordBox,
            // start listening to its PasswordChanged event

            var box = dp as PasswordBox;

            if (box == null)
            {
                return;
            }

            var wasBound = (bool) (e.OldValue);
            var needToBind = (bool) (e.NewValue);

            // The callback only runs on a real change. Going from false to true adds the handler
            // once, and going from true to false removes it once, so a box never holds duplicate
            // subscriptions.
            if (wasBound)
            {
                box.PasswordChanged -= HandlePasswordChanged;
            }

            if (needToBind)
            {
                box.PasswordChanged += HandlePasswordChanged;
            }
        }

        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            // The handler is only ever attached to PasswordBox instances in this class, so the
            // cast yields a box.
            var box = sender as PasswordBox;

            // set a flag to indicate that we're updating the password
            SetUpdatingPassword(box, true);
            // push the new password into the BoundPassword property
            SetBoundPassword(box, box.Password);
            SetUpdatingPassword(box, false);
        }

        public static void SetBindPassword(DependencyObject d, bool value)
        {
            d.SetValue(BindPassword, value);
        }

        public static bool GetBindPassword(DependencyObject d)
        {
            return (bool) d.GetValue(BindPassword);
        }

        public static string GetBoundPassword(DependencyObject d)
        {
            return (string) d.GetValue(BoundPassword);
        }

        public static void SetBoundPassword(DependencyObject d, string value)
        {
            d.SetValue(BoundPassword, value);
        }

        private static bool GetUpdatingPassword(DependencyObject d)
        {
            return (bool) d.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject d, bool value)
        {
            d.SetValue(UpdatingPassword, value);
        }
    }
}
