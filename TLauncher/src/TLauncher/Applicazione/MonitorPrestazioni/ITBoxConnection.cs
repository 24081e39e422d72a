/*
 * Contract for an asynchronously started, stopped and disposable TBox connection that exposes its
 * last received data and time, connection state, health severity and current alerts, and dismisses
 * alerts by id.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TLauncher.Applicazione.MonitorPrestazioni {
    internal interface ITBoxConnection : IAsyncDisposable {
        CTBoxDati? LastData { get; }
        DateTime? LastReceivedAt { get; }
        CTBoxConnectionManager.TBoxConnectionState ConnectionState { get; }
        Task StartAsync();
        Task StopAsync();
        void DismissAlert(string pId);

        TBoxSeverity StatoSalute { get; }

        IEnumerable<CTBoxAlertState> CurrentAlertStates { get; }
    }
}
