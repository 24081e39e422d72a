/*
 * Tracks health alerts for one T-Box, keyed by its IP. Each Evaluate call turns a CTBoxDati sample
 * into severities under string alert ids and compares each one with the stored severity. On a
 * change it records the transition, asks the policy registry whether to invoke the callback, and
 * appends the event to a monthly JSONL history file. The in-memory state is loaded from
 * current_state.json at construction and rewritten when a cycle changes something, when the forced
 * sample interval elapses, or when an alert is dismissed. Only writes to last_data.json take a
 * lock.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Text;
using System.Text.Json;
using TLauncher;
using TLauncher.varie;

namespace TLauncher.Applicazione.MonitorPrestazioni
{
	internal class CTBoxAlertManager
	{
		/// <summary>
		/// Selects the per-device folder through CTBoxConnectionManager.GetLogPath and is passed as
		/// the first argument to _onAlert.
		/// </summary>
		private readonly string _ip;
		/// <summary>
		/// Invoked only on a severity change that the policy for that alert id approves.
		/// </summary>
		private readonly Action<string, CTBoxAlert> _onAlert;
		private readonly CTBoxPolicyRegistry _policyRegistry;

		/// <summary>
		/// Maps alert ids such as "system.cpu" or "pools.&lt;key&gt;" to their state; Evaluate
		/// never removes entries and instead sets elements missing from a report back to Ok.
		/// </summary>
		private readonly Dictionary<string, CTBoxAlertState> _alertStates = new();
		private DateTime _lastSaveTime = DateTime.MinValue;
		/// <summary>
		/// Starts at MinValue, so without a saved state file the first Evaluate writes a sample at
		/// once; LoadStateFromFile sets it to the load time.
		/// </summary>
		private DateTime _lastSampleTime = DateTime.MinValue;
		/// <summary>
		/// Set by UpdateAlertState, Dismiss and ResetDismiss; cleared at the start of each Evaluate
		/// and after each successful save.
		/// </summary>
		private bool _stateChangedSinceLastSave = false;

		/// <summary>
		/// One hour normally; the constructor lowers it to ten seconds when running from Visual
		/// Studio.
		/// </summary>
		private TimeSpan _forceSaveInterval = TimeSpan.FromHours(1);
		// Lock object for the last_data.json file to prevent concurrent writes.
		private readonly object _lastDataFileLock = new object();
		private static CContestoApplicazione App => CContestoApplicazione.GetInstance();


		/// <summary>
		/// The three thresholds are compared with a strict greater-than, so a reading of exactly
		/// 90.0 stays Ok.
		/// </summary>
		private double ThresholdCpu = 90.0;
		private double ThresholdMemory = 90.0;
		private double ThresholdTemperature = 80.0;

		/// <summary>
		/// The saved state is loaded before any evaluation, so a problem that persists across a
		/// restart keeps its severity and does not produce a new Raised transition.
		/// </summary>
		public CTBoxAlertManager(string ip, Action<string, CTBoxAlert> onAlert, CTBoxPolicyRegistry policyRegistry)
		{
			_ip = ip;
			_onAlert = onAlert;
			_policyRegistry = policyRegistry;
			LoadStateFromFile();

			if (CContestoApplicazione.EsecuzioneDaVisualStudio)
				_forceSaveInterval = TimeSpan.FromSeconds(10);
		}


		/// <summary>
		/// Returns a new list so callers can enumerate it while Evaluate adds entries; the state
		/// objects inside it are the live, shared instances.
		/// </summary>
		public IEnumerable<CTBoxAlertState> GetCurrentAlertStates()
		{
			return _alertStates.Values.ToList();
		}

		/// <summary>
		/// System metrics get fixed ids and ignore elementKey, while Disks, Pools and Containers
		/// need a non-empty key. Any exception becomes an "unknown.&lt;type&gt;" id; for example,
		/// Disks with a null key gives "unknown.disks", and Disks with an empty key gives
		/// "unknown.disks." because only null drops the suffix.
		/// </summary>
		private static string GenerateAlertId(AlertType type, string? elementKey = null)
		{
			try
			{
				return type switch
				{
					AlertType.Cpu => "system.cpu",
					AlertType.Temperature => "system.temperature",
					AlertType.IoWait => "system.iowait",
					AlertType.Memory => "system.memory",
					AlertType.DiskGlobal => "system.disk.boot",
					AlertType.Ping => "system.ping",
					AlertType.Disks => !string.IsNullOrEmpty(elementKey)
								? $"disk.smart.{elementKey}"
								: throw new ArgumentNullException(nameof(elementKey), "L'ID per l'alert di tipo Disks richiede una elementKey."),
					AlertType.Pools => !string.IsNullOrEmpty(elementKey)
								? $"pools.{elementKey}"
								: throw new ArgumentNullException(nameof(elementKey), "L'ID per l'alert di tipo Pools richiede una elementKey."),
					AlertType.Containers => !string.IsNullOrEmpty(elementKey)
								? $"containers.{elementKey}"
								: throw new ArgumentNullException(nameof(elementKey), "L'ID per l'alert di tipo Containers richiede una elementKey."),
					_ => throw new NotImplementedException($"La generazione dell'ID per il tipo di alert '{type}' non è implementata.")
				};
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) Debugger.Break();
				CContestoApplicazione.GetInstance()?.LogService?.LogError($"Errore imprevisto in {CUtility.GetFunzioneChiamante()}: {ex.Message}");
				return "unknown." + type.ToString().ToLowerInvariant() + (elementKey != null ? "." + elementKey : "");
			}
		}

		/// <summary>
		/// Valuta lo stato attuale della T-Box
		/// e aggiorna lo stato degli alert.
		/// </summary>
		public void Evaluate(CTBoxDati pDatiTBox)
		{
			try
			{
				// Cleared here so that the save decision at the end reflects only changes made in
				// this cycle.
				_stateChangedSinceLastSave = false; // Reset flag for this evaluation cycle

				// --- Helper function for severity mapping ---
				static TBoxSeverity MapDiskSeverity(int value) => value switch
				{
					0 => TBoxSeverity.Critical,
					1 => TBoxSeverity.Warning,
					_ => TBoxSeverity.Ok,
				};

				// --- Evaluation of different alert types ---
				var cpuSeverity = pDatiTBox.Cpu > ThresholdCpu ? TBoxSeverity.Warning : TBoxSeverity.Ok;
				// The third argument becomes the stored value ("CPU: 92.3%" for a reading of
				// 92.34), and the fourth lands in elementKey, which GenerateAlertId ignores for
				// system metrics. A reading of 90.0 is Ok and 90.1 is Warning.
				UpdateAlertState(AlertType.Cpu, cpuSeverity, $"CPU: {pDatiTBox.Cpu:F1}%", pDatiTBox.Cpu.ToString("F1"));

				var memSeverity = pDatiTBox.Mem > ThresholdMemory ? TBoxSeverity.Warning : TBoxSeverity.Ok;
				UpdateAlertState(AlertType.Memory, memSeverity, $"RAM: {pDatiTBox.Mem:F1}%", pDatiTBox.Mem.ToString("F0"));

				var tempSeverity = pDatiTBox.Temp > ThresholdTemperature ? TBoxSeverity.Warning : TBoxSeverity.Ok;
				UpdateAlertState(AlertType.Temperature, tempSeverity, $"Temperatura: {pDatiTBox.Temp:F1}°C", pDatiTBox.Temp.ToString("F1"));

				// Unlike the other metrics this test is inclusive, so an IO wait of exactly 1.0 is
				// already a Warning.
				var iowSeverity = pDatiTBox.IowW >= 1 ? TBoxSeverity.Warning : TBoxSeverity.Ok;
				UpdateAlertState(AlertType.IoWait, iowSeverity, $"IO Wait: {pDatiTBox.IowW:F1}%", pDatiTBox.IowW.ToString("F1"));

				// Only the text "err", in any letter case, counts as Critical; any other ping text
				// is Ok.
				UpdateAlertState(AlertType.Ping, string.Equals(pDatiTBox.Ping, "err", StringComparison.OrdinalIgnoreCase) ? TBoxSeverity.Critical : TBoxSeverity.Ok, "Ping: " + pDatiTBox.Ping, pDatiTBox.Ping.ToString());

				// --- Evaluation of disks ---
				var currentDiskKeys = _alertStates.Keys.Where(k => k.StartsWith("disk.smart.", StringComparison.OrdinalIgnoreCase)).ToHashSet();
				// Holds full alert ids ("disk.smart.<key>"), not bare keys, so it can be matched
				// against currentDiskKeys, which was captured before this cycle's updates.
				var currentDiskSerials = new HashSet<string>();

				if (pDatiTBox.Disks != null)
				{
					foreach (var disk in pDatiTBox.Disks)
					{
						// Disk values map 0 to Critical and 1 to Warning, and every other integer,
						// such as 2 or -1, maps to Ok.
						var alertId = GenerateAlertId(AlertType.Disks, disk.Key);
						currentDiskSerials.Add(alertId);
						UpdateAlertState(AlertType.Disks, MapDiskSeverity(disk.Value), $"{disk.Value}", disk.Key);
					}
				}
				// Handle disks that disappeared from the current report
				foreach (var staleAlert in currentDiskKeys.Where(id => !currentDiskSerials.Contains(id)))
				{
					// Recovers the element key from the id, for example "disk.smart.sda" gives
					// "sda".
					var diskName = staleAlert.Substring("disk.smart.".Length);
					// A disk that was Warning or Critical goes through a Resolved transition here;
					// one already Ok only has its value changed to "N/A".
					UpdateAlertState(AlertType.Disks, TBoxSeverity.Ok, "N/A", diskName);
				}

				// --- Evaluation of ZFS pools ---
				var currentPoolKeys = _alertStates.Keys.Where(k => k.StartsWith("pools.", StringComparison.OrdinalIgnoreCase)).ToHashSet();
				var currentPoolNames = new HashSet<string>();

				if (pDatiTBox.Pools != null)
				{
					foreach (var pool in pDatiTBox.Pools)
					{
						var alertId = GenerateAlertId(AlertType.Pools, pool.Key);
						currentPoolNames.Add(alertId);
						// Starts as Ok, so any pool status other than DEGRADED, FAULTED or
						// OFFLINE, including unrecognised text, counts as healthy.
						var poolSeverity = TBoxSeverity.Ok;
						if (string.Equals(pool.Value, "ONLINE", StringComparison.OrdinalIgnoreCase)) poolSeverity = TBoxSeverity.Ok;
						else if (string.Equals(pool.Value, "DEGRADED", StringComparison.OrdinalIgnoreCase)) poolSeverity = TBoxSeverity.Warning;
						else if (string.Equals(pool.Value, "FAULTED", StringComparison.OrdinalIgnoreCase)) poolSeverity = TBoxSeverity.Critical;
						else if (string.Equals(pool.Value, "OFFLINE", StringComparison.OrdinalIgnoreCase)) poolSeverity = TBoxSeverity.Critical;
						// The raw pool status text is stored as the value.
						UpdateAlertState(AlertType.Pools, poolSeverity, pool.Value, pool.Key);
					}
				}
				// Handle pools that disappeared from the current report
				foreach (var staleAlert in currentPoolKeys.Where(id => !currentPoolNames.Contains(id)))
				{
					// Strips the "pools." prefix to get back the pool key.
					var poolName = staleAlert.Substring("pools.".Length);
					UpdateAlertState(AlertType.Pools, TBoxSeverity.Ok, "N/A", poolName);
				}

				// --- Evaluation of Docker containers ---
				var currentContainerKeys = _alertStates.Keys.Where(k => k.StartsWith("containers.", StringComparison.OrdinalIgnoreCase)).ToHashSet();
				var currentContainerIds = new HashSet<string>();

				if (pDatiTBox.Containers != null)
				{
					foreach (var dockerInfo in pDatiTBox.Containers)
					{
						// Null entries are skipped and never added to currentContainerIds, so they
						// count as absent.
						var container = dockerInfo.Value;

						if (container != null)
						{
							// The id comes from container.Id, not from the dictionary key of the
							// entry.
							var alertId = GenerateAlertId(AlertType.Containers, container.Id);
							currentContainerIds.Add(alertId);
							// Only Running == 1 counts as running; any other value makes the
							// container Critical.
							var isRunning = container.Running == 1;
							var containerSeverity = isRunning ? TBoxSeverity.Ok : TBoxSeverity.Critical;
							var lastValue = isRunning ? "Attivo" : "Spento";
							UpdateAlertState(AlertType.Containers, containerSeverity, lastValue, container.Id);
						}
					}
				}
				// Handle containers that disappeared from the current report
				foreach (var staleAlert in currentContainerKeys.Where(id => !currentContainerIds.Contains(id)))
				{
					var containerId = staleAlert.Substring("containers.".Length);
					UpdateAlertState(AlertType.Containers, TBoxSeverity.Ok, "N/A", containerId);
				}

				// Log current state as a sample every hour to ensure continuity.
				if (DateTime.UtcNow - _lastSampleTime > _forceSaveInterval)
				{
					// Once the interval has passed, a sample and a full save happen whether or not
					// anything changed. After a load the first sample comes one interval later,
					// because the load sets _lastSampleTime.
					LogCurrentStateAsSample();
					_lastSampleTime = DateTime.UtcNow;
					SaveStateToFile(); // Also save the full state on this hourly sample
				}
				else if (_stateChangedSinceLastSave)
				{
					// Save state to file only if a change was detected during this evaluation cycle.
					SaveStateToFile();
				}
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) Debugger.Break();
				CContestoApplicazione.GetInstance()?.LogService?.LogError($"Errore imprevisto in {CUtility.GetFunzioneChiamante()}: {ex.Message}");
			}
		}

		/// <summary>
		/// A "problem" means Warning or above. Ok to Warning is Raised, Critical to Ok is Resolved,
		/// Warning to Critical is Escalated, and Critical to Warning is DeEscalated. A change that
		/// stays on one side of the Warning line is classed by direction alone.
		/// </summary>
		private static TBoxAlertTransition GetTransition(TBoxSeverity previous, TBoxSeverity current)
		{
			if (previous == current) return TBoxAlertTransition.None;

			bool prevIsProblem = previous >= TBoxSeverity.Warning;
			bool currentIsProblem = current >= TBoxSeverity.Warning;

			if (!prevIsProblem && currentIsProblem) return TBoxAlertTransition.Raised;
			if (prevIsProblem && !currentIsProblem) return TBoxAlertTransition.Resolved;
			if (current > previous) return TBoxAlertTransition.Escalated;
			if (current < previous) return TBoxAlertTransition.DeEscalated;

			return TBoxAlertTransition.None;
		}

		/// <summary>
		/// A new id starts as Ok, so its first report of Warning or Critical becomes a Raised
		/// transition, while a first Ok report only stores the value. With unchanged severity only
		/// LastValue is updated, and nothing is notified or logged. DismissedSeverity is never
		/// touched here.
		/// </summary>
		private void UpdateAlertState(AlertType type, TBoxSeverity newSeverity, string value, string? elementKey = null)
		{
			try
			{
				var alertId = GenerateAlertId(type, elementKey);
				var now = DateTime.UtcNow;
				var stateChanged = false;

				if (!_alertStates.TryGetValue(alertId, out var state))
				{
					state = new CTBoxAlertState { Id = alertId, Severity = TBoxSeverity.Ok };
					_alertStates[alertId] = state;
				}

				var oldSeverity = state.Severity;

				if (oldSeverity == newSeverity)
				{
					if (state.LastValue != value)
					{
						state.LastValue = value;
						_stateChangedSinceLastSave = true; // Flag state change for save
					}
					return;
				}

				_stateChangedSinceLastSave = true; // Flag state change for save
				// Computed before state.Severity is overwritten, because the transition depends on
				// the old severity.
				TBoxAlertTransition transition = GetTransition(oldSeverity, newSeverity);

				state.Severity = newSeverity;
				state.LastValue = value;
				state.LastChangedAt = now;

				// Un'unica chiamata a FormatAlertMessage che gestisce tutte le transizioni
				string formattedMessage = FormatAlertMessage(state, transition);
				state.LastMessage = formattedMessage; // Chiave: salviamo il messaggio standardizzato

				// RaisedAt is set only on Raised, so an escalation keeps the time the problem
				// first appeared.
				if (transition == TBoxAlertTransition.Raised) state.RaisedAt = now;
				if (transition == TBoxAlertTransition.Resolved) state.ResolvedAt = now;

				// The policy is looked up by the full alert id, so each disk, pool or container id
				// is passed separately.
				var policy = _policyRegistry.Get(alertId);
				// Controlliamo la policy per decidere se notificare, ma poi usiamo il messaggio standardizzato
				if (policy.ShouldNotify(state, transition))
				{
					// Chiamiamo il delegate con il messaggio già formattato
					_onAlert(_ip, new CTBoxAlert(alertId, formattedMessage, newSeverity));
				}

				// Log the transition event
				var transitionEvent = new CAlertTransitionEvent
				{
					Id = alertId,
					Timestamp = now,
					PreviousSeverity = oldSeverity,
					NewSeverity = newSeverity,
					Message = formattedMessage, // Salviamo anche nel log lo stesso messaggio
					Value = value
				};
				// The history line is written whether or not the policy allowed a notification.
				LogTransitionEvent(transitionEvent);
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) Debugger.Break();
				CContestoApplicazione.GetInstance()?.LogService?.LogError($"Errore imprevisto in {CUtility.GetFunzioneChiamante()}: {ex.Message}");
			}
		}

		/// <summary>
		/// Overwrites last_data.json with the latest raw sample. The lock is an instance field, so
		/// it only orders writes made through this manager.
		/// </summary>
		public void SalvaUltimoCampione(CTBoxDati data)
		{
			try
			{
				string json = JsonSerializer.Serialize(data);

				string path = CTBoxConnectionManager.GetLogPath(_ip);

				Directory.CreateDirectory(path);
				string filePath = Path.Combine(path, "last_data.json");
				lock (_lastDataFileLock)
				{
					File.WriteAllText(filePath, json);
				}
			}
			catch (Exception ex)
			{
				App.LogService.LogError($"Errore durante il salvataggio dell'ultimo campione T-Box per l'IP {_ip}: {ex.Message}");
			}
		}

		/// <summary>
		/// Does nothing for an unknown id or for an alert at Ok. Otherwise it remembers the current
		/// severity as dismissed and saves immediately instead of waiting for the next Evaluate.
		/// </summary>
		public void Dismiss(string alertId)
		{
			if (_alertStates.TryGetValue(alertId, out var state) && state.Severity > TBoxSeverity.Ok)
			{
				state.DismissedSeverity = state.Severity;
				_stateChangedSinceLastSave = true;
				SaveStateToFile();
			}
		}

		/// <summary>
		/// Clears the dismissal whatever the current severity is, and saves immediately if the id
		/// exists.
		/// </summary>
		public void ResetDismiss(string alertId)
		{
			if (_alertStates.TryGetValue(alertId, out var state))
			{
				state.DismissedSeverity = null;
				_stateChangedSinceLastSave = true;
				SaveStateToFile();
			}
		}

		/// <summary>
		/// Appends one JSON line per transition to history/yyyy-MM.jsonl. The month comes from the
		/// UTC event timestamp, so files switch at the UTC month boundary.
		/// </summary>
		private void LogTransitionEvent(CAlertTransitionEvent pTransitionEvent)
		{
			try
			{
				var dirPath = Path.Combine(CTBoxConnectionManager.GetLogPath(_ip), "history");
				Directory.CreateDirectory(dirPath);

				var fileName = $"{pTransitionEvent.Timestamp:yyyy-MM}.jsonl";
				var filePath = Path.Combine(dirPath, fileName);
				var json = JsonSerializer.Serialize(pTransitionEvent);

				File.AppendAllText(filePath, json + Environment.NewLine);
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) Debugger.Break();
				App.LogService.LogError($"Errore durante la scrittura del log di transizione per TBox {_ip}: {ex.Message}");
			}
		}

		/// <summary>
		/// Writes every non-Ok state as a JSON line into the same monthly file as the transition
		/// events, so that file mixes two record shapes. When all alerts are Ok nothing is written.
		/// </summary>
		private void LogCurrentStateAsSample()
		{
			try
			{
				var dirPath = Path.Combine(CTBoxConnectionManager.GetLogPath(_ip), "history");
				Directory.CreateDirectory(dirPath);

				var fileName = $"{DateTime.UtcNow:yyyy-MM}.jsonl";
				var filePath = Path.Combine(dirPath, fileName);
				var options = new JsonSerializerOptions { WriteIndented = false }; // No indentation for JSONL

				var sb = new StringBuilder();
				foreach (var state in _alertStates.Values.Where(s => s.Severity != TBoxSeverity.Ok))
				{
					sb.AppendLine(JsonSerializer.Serialize(state, options));
				}

				if (sb.Length > 0)
				{
					File.AppendAllText(filePath, sb.ToString());
				}
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) Debugger.Break();
				App.LogService.LogError($"Errore durante la scrittura del campione di stato per TBox {_ip}: {ex.Message}");
			}
		}

		/// <summary>
		/// A missing file leaves the dictionary empty and both timestamps at MinValue. A null
		/// deserialization result keeps the current entries but still sets the timestamps to now. A
		/// read or parse error is logged and leaves things as they were.
		/// </summary>
		private void LoadStateFromFile()
		{
			try
			{
				var filePath = Path.Combine(CTBoxConnectionManager.GetLogPath(_ip), "current_state.json");
				if (!File.Exists(filePath)) return;

				var json = File.ReadAllText(filePath);
				var loadedStates = JsonSerializer.Deserialize<Dictionary<string, CTBoxAlertState>>(json);

				if (loadedStates != null)
				{
					_alertStates.Clear();
					foreach (var state in loadedStates)
					{
						_alertStates[state.Key] = state.Value;
					}
				}
				var now = DateTime.UtcNow;
				_lastSaveTime = now;
				_lastSampleTime = now; // Assume last save was also a sample point
			}
			catch (Exception ex)
			{
				if (Debugger.IsAttached) Debugger.Break();
				App.LogService.LogError($"Errore durante il caricamento dello stato degli alert per TBox {_ip}: {ex.Message}");
			}
		}

		private void SaveStateToFile()
		{
			try
			{
				// Rewrites the whole dictionary as indented JSON, keyed by alert id, in the same
				// shape LoadStateFromFile reads back.
				var dirPath = CTBoxConnectionManager.GetLogPath(_ip);
				Directory.CreateDirectory(dirPath);
				var filePath = Path.Combine(dirPath, "current_state.json");
				var json = JsonSerializer.Serialize(_alertStates, new JsonSerializerOptions { WriteIndented = true });
				File.WriteAllText(filePath, json);
				_lastSaveTime = DateTime.UtcNow;
				_stateChangedSinceLastSave = false; // Reset flag after saving
			}
			catch (Exception ex)
			{
				App.LogService.LogError($"Errore durante il salvataggio dello stato degli alert per TBox {_ip}: {ex.Message}");
			}
		}

		/// <summary>
		/// Looks only at .jsonl files directly in the device folder whose name parses as yyyyMMdd.
		/// It deletes those dated more than seven days before today's local date. An error on one
		/// file is logged and the loop moves on to the next.
		/// </summary>
		private void PulisciLog()
		{
			try
			{
				var dirPath = CTBoxConnectionManager.GetLogPath(_ip);
				if (!Directory.Exists(dirPath)) return;

				foreach (var file in Directory.EnumerateFiles(dirPath, "*.jsonl"))
				{
					try
					{
						var fileDateStr = Path.GetFileNameWithoutExtension(file);
						if (DateTime.TryParseExact(fileDateStr, "yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var fileDate))
						{
							if (fileDate.Date < DateTime.Now.Date.AddDays(-7))
							{
								File.Delete(file);
							}
						}
					}
					catch (Exception ex)
					{
						App.LogService.LogError($"Errore imprevisto durante la pulizia dei log degli alert per TBox {_ip}: {CUtility.GetFunzioneChiamante()} - {ex.Message}");
						continue;
					}
				}

			}
			catch (Exception ex)
			{
				App.LogService.LogError($"Errore imprevisto durante la pulizia dei log degli alert per TBox {_ip}: {CUtility.GetFunzioneChiamante()} - {ex.Message}");
			}

		}
		/// <summary>
		/// Ok and Info both show green, Warning yellow and Critical red; any other value falls back
		/// to green.
		/// </summary>
		public static TLauncher.Varie.ChiaveImmagineEnum GetImmagineFromSeverity(TBoxSeverity pSeverity)
		{
			return pSeverity switch
			{
				TBoxSeverity.Ok => TLauncher.Varie.ChiaveImmagineEnum.TBoxVerde,
				TBoxSeverity.Info => TLauncher.Varie.ChiaveImmagineEnum.TBoxVerde,
				TBoxSeverity.Warning => TLauncher.Varie.ChiaveImmagineEnum.TBoxGialla,
				TBoxSeverity.Critical => TLauncher.Varie.ChiaveImmagineEnum.TBoxRossa,
				_ => TLauncher.Varie.ChiaveImmagineEnum.TBoxVerde
			};
		}

		/// <summary>
		/// Returns the highest severity over all stored alerts and ignores DismissedSeverity, so a
		/// dismissed Critical still makes the result Critical.
		/// </summary>
		public TBoxSeverity GetCurrentSeverity()
		{
			if (_alertStates.Count == 0) return TBoxSeverity.Ok;

			var maxSeverity = TBoxSeverity.Ok;
			foreach (var state in _alertStates.Values)
			{
				if (state.Severity > maxSeverity)
					maxSeverity = state.Severity;
			}
			return maxSeverity;
		}

		/// <summary>
		/// Values outside the four listed fall back to their enum name in upper case.
		/// </summary>
		public static string DescrizioneTBoxSeverity(TBoxSeverity pSeverity)
		{
			return pSeverity switch
			{
				TBoxSeverity.Ok => "Nessun problema",
				TBoxSeverity.Info => "Nessun problema",
				TBoxSeverity.Warning => "Problema non grave",
				TBoxSeverity.Critical => "Problema grave",
				_ => pSeverity.ToString().ToUpperInvariant()
			};
		}


		/// <summary>
		/// Any transition not listed, including None, returns the previous LastMessage unchanged.
		/// </summary>
		private static string FormatAlertMessage(CTBoxAlertState state, TBoxAlertTransition transition)
		{
			var friendlyName = GetFriendlyAlertName(state.Id);
			var severityDescription = DescrizioneTBoxSeverity(state.Severity); // Usa la descrizione, non il nome raw dell'enum
			var valueString = $"Valore: {state.LastValue}";

			return transition switch
			{
				TBoxAlertTransition.Raised => $"La condizione di salute di '{friendlyName}' è passata allo stato '{severityDescription}'",
				TBoxAlertTransition.Escalated => $"La condizione di salute di '{friendlyName}' è peggiorata allo stato '{severityDescription}'",
				TBoxAlertTransition.DeEscalated => $"La condizione di salute di '{friendlyName}' è migliorata allo stato '{severityDescription}'",
				TBoxAlertTransition.Resolved => $"Il problema su '{friendlyName}' è stato risolto.",
				_ => state.LastMessage // Fallback a un messaggio gestito internamente
			};
		}

		/// <summary>
		/// Matches by prefix, so every disk, pool or container shares one name per kind. Ids with
		/// no known prefix, such as "unknown.disks", are returned unchanged.
		/// </summary>
		private static string GetFriendlyAlertName(string alertId)
		{
			if (alertId.StartsWith("system.cpu", StringComparison.OrdinalIgnoreCase)) return "Carico CPU";
			if (alertId.StartsWith("system.memory", StringComparison.OrdinalIgnoreCase)) return "Utilizzo Memoria";
			if (alertId.StartsWith("system.temperature", StringComparison.OrdinalIgnoreCase)) return "Temperatura";
			if (alertId.StartsWith("system.iowait", StringComparison.OrdinalIgnoreCase)) return "I/O Wait";
			if (alertId.StartsWith("system.ping", StringComparison.OrdinalIgnoreCase)) return "Ping T-Box";
			if (alertId.StartsWith("disk.smart.", StringComparison.OrdinalIgnoreCase)) return "Stato dischi";
			if (alertId.StartsWith("pools.", StringComparison.OrdinalIgnoreCase)) return "Stato pools";
			if (alertId.StartsWith("containers.", StringComparison.OrdinalIgnoreCase)) return "Stato containers";
			return alertId; // Fallback
		}

		/// <summary>
		/// Each member maps in GenerateAlertId to either a fixed id or an id prefix followed by an
		/// element key.
		/// </summary>
		public enum AlertType
		{
			Cpu,
			Temperature,
			IoWait,
			Memory,
			DiskGlobal,
			Disks,
			Ping,
			Pools,
			Containers
		}
	}

	/// <summary>
	/// The payload passed to _onAlert, carrying the alert id, the formatted message and the new
	/// severity.
	/// </summary>
	internal record CTBoxAlert(string id, string Message, TBoxSeverity Severity);
	/// <summary>
	/// Serialized as the values of current_state.json and, for non-Ok entries, as sample lines in
	/// the history files.
	/// </summary>
	public class CTBoxAlertState
	{
		public string Id { get; set; }
		public TBoxSeverity Severity { get; set; }
		public TBoxSeverity? DismissedSeverity { get; set; } = null; // The severity that was dismissed
		public string LastMessage { get; set; }
		public string LastValue { get; set; }
		/// <summary>
		/// Set only on a Raised transition; escalations and de-escalations leave it unchanged.
		/// </summary>
		public DateTime? RaisedAt { get; set; } = null;
		public DateTime? LastChangedAt { get; set; } = null;
		public DateTime? ResolvedAt { get; set; } = null;
	}

	/// <summary>
	/// Written as one JSON line in the monthly history file for each severity change.
	/// </summary>
	public class CAlertTransitionEvent
	{
		public string Id { get; set; }
		public DateTime Timestamp { get; set; }
		public TBoxSeverity PreviousSeverity { get; set; }
		public TBoxSeverity NewSeverity { get; set; }
		public string Message { get; set; }
		public string Value { get; set; }
	}
}
