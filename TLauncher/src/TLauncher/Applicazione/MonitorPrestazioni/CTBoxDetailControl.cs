using AutoUpdaterDotNET;
using Telerik.WinControls.UI;
using TLauncher.Applicazione;
using TLauncher.Applicazione.MonitorPrestazioni;
using TLauncher.Applicazione.Varie;

namespace TLauncher.Applicazione.MonitorPrestazioni;
