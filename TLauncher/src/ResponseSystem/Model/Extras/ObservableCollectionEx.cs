using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Threading;

namespace ResponseSystem.Model.Extras {
	/// <summary>
	/// Extended observable collection for adding the RemoveAll function and UI Thread-safe CollectionChanged event handler
	/// </summary>
	/// <typeparam name="T">Determines the type of object to store in the collection</typeparam>
	public class ObservableCollectionEx<T> : ObservableCollection<T>
	{
		/// <summary>
		/// Overriden event definition
		/// </summary>
		public override event NotifyCollectionChangedEventHandler CollectionChanged;

		/// <summary>
		/// Extended functionality. Because RemoveAll such that it is happens that a
		/// CollectionChanged notification is pending when the collection clear's it's contents.
		/// </summary>
		public void RemoveAll() {
			while (Count > 0)
				RemoveAt(Count - 1);
		}

		/// <summary>
		/// Overridden OnCollectionChanged function. Used to bind to dispatchers if needed.
		/// </summary>
		/// <param name="e">The changes to enact</param>
		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
			if (CollectionChanged != null) {
				var invocationList = CollectionChanged.GetInvocationList().Cast<NotifyCollectionChangedEventHandler>()
				.Select(n => new { Handler = n, DispatcherObject = n.Target as DispatcherObject })
				.Where(a => a.DispatcherObject != null);

				var dispatcher = invocationList.Select(a => a.DispatcherObject.Dispatcher).FirstOrDefault();
				if (dispatcher != null && !dispatcher.CheckAccess()) {
					dispatcher.Invoke(DispatcherPriority.DataBind,
					  (Action)(() => OnCollectionChanged(e)));
					return;
				}

				foreach (var handler in CollectionChanged.GetInvocationList()) {
					var nh = (NotifyCollectionChangedEventHandler)handler;
					nh.Invoke(this, e);
				}
			}
		}
	}
}
