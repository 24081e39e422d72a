/*
 * Two extension methods. One copies a sequence into an ObservableCollectionEx in enumeration
 * order. The other blocks on a Task while the WPF dispatcher keeps running.
 */
namespace ResponseSystem.Model.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using ResponseSystem.Model.Extras;

    public static class Extensions
    {
        public static ObservableCollectionEx<T> ToObservableCollectionEx<T>(this IEnumerable<T> collection)
        {
            var oc = new ObservableCollectionEx<T>();
            foreach (var me in collection)
            {
                oc.Add(me);
            }
            return oc;
        }

        public static void WaitWithPumping(this Task task)
        {
            if (task == null) throw new ArgumentNullException(na.nu.Mk());
            var nestedFrame = new DispatcherFrame();
            // The continuation ends the nested frame that PushFrame runs. UI messages are
            // processed until then. task.Wait afterwards rethrows any fault or cancellation as an
            // AggregateException.
            task.ContinueWith(_ => nestedFrame.Continue = false);
            Dispatcher.PushFrame(nestedFrame);
            task.Wait();
        }
    }
}
