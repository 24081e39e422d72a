using AutoUpdaterDotNET;
using Telerik.WinControls.UI;
using TLauncher.Log;
using VelreVio.Applicazione;
using VelreVio.Applicazione.MonitorPrestazioni;
using VelreVio.Applicazione.Varie;
using VelreVio.Extensions;

namespace VelreVio.Telerik;
