using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Npgsql;
using TLauncher.Configurazione;
using TLauncher.varie;

namespace TLauncher.Database
{
    /// <summary>
    /// One PostgreSQL database (a gestionale's archive, the VoIP call-log database or the server's
    /// system database "postgres"), given by its connection string: connection test, the queries the
    /// launcher runs on it, backup with pg_dump and restore with pg_restore.
    /// Tables of the Geco archive used here (schema public): parametri (columns of CParametro),
    /// anagrafica_licenze (CAnagraficaLicenze), anagrafiche (id, nome, cognome, ragione_sociale,
    /// telefono, cellulare), condomini (id, nome, percorso_copertina), condomini_anagrafiche
    /// (id_condominio, id_anagrafica), amministratori (percorso_firma). The call log is the table
    /// log_chiamate_voip (columns of CLogChiamateVoip).
    /// </summary>
    public class CDatabase
    {
        /// <summary>
        /// SQLSTATE of "database does not exist": callers look for it inside the text of a failed
        /// connection (the messages of this class start with the SQLSTATE).
        /// </summary>
        public const string CODICE_ERRORE_DB_INESISTENTE = "3D000";

        /// <summary>Group of the parametri rows written by the launcher.</summary>
        private const string GRUPPO_PARAMETRI_LAUNCHER = "Launcher";
        private const string PARAMETRO_GLOBALI_LAUNCHER = "ParametriGlobali";
        private const string PARAMETRO_INVIA_CONDOMINI_CRM = "InviaCondominiCrm";
        private const string PARAMETRO_CARTELLA_CONDIVISA = "CartellaCondivisa";

        private readonly NpgsqlConnectionStringBuilder _parametri;

        public CDatabase(string pConnectionString)
        {
            _parametri = new NpgsqlConnectionStringBuilder(pConnectionString);
        }

        /// <summary>Database the queries of this object run on.</summary>
        public string NomeDatabase => _parametri.Database;

        public override string ToString() => $"'{_parametri.Database}' su '{_parametri.Host}:{_parametri.Port}'";

        #region Connessione

        /// <summary>
        /// Opens a connection, giving up after pTimeoutMs milliseconds. The caller owns (and closes)
        /// the connection. A server error is reported as "SQLSTATE: text".
        /// </summary>
        public async Task<CResult<NpgsqlConnection>> getConnectionWithTimeout(int pTimeoutMs)
        {
            var csb = new NpgsqlConnectionStringBuilder(_parametri.ConnectionString)
            {
                Timeout = Math.Min(1024, Math.Max(1, (pTimeoutMs + 999) / 1000)),
            };
            var connessione = new NpgsqlConnection(csb.ConnectionString);
            using var cts = new CancellationTokenSource();
            if (pTimeoutMs > 0) cts.CancelAfter(pTimeoutMs);
            try
            {
                await connessione.OpenAsync(cts.Token).ConfigureAwait(false);
                return new CSuccessResult<NpgsqlConnection>(connessione);
            }
            catch (OperationCanceledException)
            {
                connessione.Dispose();
                return new CErrorResult<NpgsqlConnection>($"Connessione a {this} non riuscita entro {pTimeoutMs} ms");
            }
            catch (Exception ex)
            {
                connessione.Dispose();
                return new CErrorResult<NpgsqlConnection>(GetMessaggioErrore(ex));
            }
        }

        private async Task<NpgsqlConnection> ApriConnessioneAsync()
        {
            var connessione = new NpgsqlConnection(_parametri.ConnectionString);
            await connessione.OpenAsync().ConfigureAwait(false);
            return connessione;
        }

        /// <summary>Text of an error; for a server error it starts with its SQLSTATE (e.g. 3D000).</summary>
        private static string GetMessaggioErrore(Exception ex)
        {
            if (ex is PostgresException pe) return $"{pe.SqlState}: {pe.MessageText}";
            if (ex.InnerException is PostgresException pei) return $"{pei.SqlState}: {pei.MessageText}";
            return ex.InnerException == null ? ex.Message : $"{ex.Message} ({ex.InnerException.Message})";
        }

        private CResult<T> CreaErrore<T>(Exception ex, string pOperazione) =>
            new CErrorResult<T>($"Errore durante {pOperazione} su {this}: {GetMessaggioErrore(ex)}");

        /// <summary>An identifier (database name) written into SQL: quoted, with its quotes doubled.</summary>
        private static string QuotaIdentificatore(string pNome) => "\"" + (pNome ?? "").Replace("\"", "\"\"") + "\"";

        private static NpgsqlCommand CreaComando(string pSql, NpgsqlConnection pConnessione, NpgsqlTransaction pTransazione = null, params (string nome, object valore)[] pParametri)
        {
            var comando = new NpgsqlCommand(pSql, pConnessione, pTransazione);
            foreach (var (nome, valore) in pParametri)
                comando.Parameters.AddWithValue(nome, valore ?? DBNull.Value);
            return comando;
        }

        private static string LeggiStringa(NpgsqlDataReader pReader, int pColonna) =>
            pReader.IsDBNull(pColonna) ? null : Convert.ToString(pReader.GetValue(pColonna), CultureInfo.InvariantCulture);

        private async Task<CResult<List<string>>> LeggiElencoStringheAsync(string pSql, string pOperazione)
        {
            try
            {
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using var comando = CreaComando(pSql, connessione);
                using var reader = await comando.ExecuteReaderAsync().ConfigureAwait(false);
                var elenco = new List<string>();
                while (await reader.ReadAsync().ConfigureAwait(false))
                {
                    var valore = LeggiStringa(reader, 0);
                    if (!string.IsNullOrEmpty(valore)) elenco.Add(valore);
                }
                return new CSuccessResult<List<string>>(elenco);
            }
            catch (Exception ex)
            {
                return CreaErrore<List<string>>(ex, pOperazione);
            }
        }

        #endregion

        #region Database e connessioni

        /// <summary>Whether a database with this name exists on the server.</summary>
        public async Task<CResult<bool>> EsisteDatabase(string pNomeDb)
        {
            try
            {
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using var comando = CreaComando("SELECT count(*) FROM pg_database WHERE datname = @nome", connessione, null, ("nome", pNomeDb));
                var numero = Convert.ToInt64(await comando.ExecuteScalarAsync().ConfigureAwait(false));
                return new CSuccessResult<bool>(numero > 0);
            }
            catch (Exception ex)
            {
                return CreaErrore<bool>(ex, $"la verifica dell'esistenza del database '{pNomeDb}'");
            }
        }

        /// <summary>Creates an empty database on the server (run it on a connection to the system database).</summary>
        public async Task<CResult<bool>> CreaDatabase(string pNomeDb)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(pNomeDb)) return new CErrorResult<bool>("Nome del database da creare non indicato");
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using var comando = CreaComando("CREATE DATABASE " + QuotaIdentificatore(pNomeDb), connessione);
                await comando.ExecuteNonQueryAsync().ConfigureAwait(false);
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return CreaErrore<bool>(ex, $"la creazione del database '{pNomeDb}'");
            }
        }

        /// <summary>True when other sessions than this one are connected to this database.</summary>
        public async Task<CResult<bool>> IsDbInUsoDaAltriUtenti()
        {
            try
            {
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using var comando = CreaComando("SELECT count(*) FROM pg_stat_activity WHERE datname = current_database() AND pid <> pg_backend_pid()", connessione);
                var numero = Convert.ToInt64(await comando.ExecuteScalarAsync().ConfigureAwait(false));
                return new CSuccessResult<bool>(numero > 0);
            }
            catch (Exception ex)
            {
                return CreaErrore<bool>(ex, "la verifica degli utenti connessi");
            }
        }

        /// <summary>Ends the other sessions connected to this database (those the user may end).</summary>
        public async Task<CResult<bool>> TerminaConnessioni()
        {
            try
            {
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using var comando = CreaComando("SELECT count(pg_terminate_backend(pid)) FROM pg_stat_activity WHERE datname = current_database() AND pid <> pg_backend_pid()", connessione);
                await comando.ExecuteScalarAsync().ConfigureAwait(false);
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return CreaErrore<bool>(ex, "la chiusura delle connessioni");
            }
        }

        /// <summary>
        /// Renames a database of the server (run it on a connection to the system database): the
        /// sessions connected to it are ended first, as PostgreSQL requires.
        /// </summary>
        public async Task<CResult<bool>> RinominaDatabase(string pNomeAttuale, string pNuovoNome)
        {
            try
            {
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using (var termina = CreaComando("SELECT count(pg_terminate_backend(pid)) FROM pg_stat_activity WHERE datname = @nome AND pid <> pg_backend_pid()", connessione, null, ("nome", pNomeAttuale)))
                    await termina.ExecuteScalarAsync().ConfigureAwait(false);
                using var comando = CreaComando($"ALTER DATABASE {QuotaIdentificatore(pNomeAttuale)} RENAME TO {QuotaIdentificatore(pNuovoNome)}", connessione);
                await comando.ExecuteNonQueryAsync().ConfigureAwait(false);
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return CreaErrore<bool>(ex, $"la rinomina del database '{pNomeAttuale}' in '{pNuovoNome}'");
            }
        }

        #endregion

        #region Archivio Geco

        /// <summary>
        /// Shared folder of the archive for a PC: the parametri row 'CartellaCondivisa' of that machine,
        /// else the one with no machine name.
        /// </summary>
        public async Task<CResult<string>> GetPercorsoCartellaCondivisa(string pNomeMacchina)
        {
            try
            {
                const string sql = "SELECT coalesce(nullif(valore_path, ''), valore_stringa) FROM parametri " +
                                   "WHERE nome_proprieta = @proprieta AND (nome_macchina = @macchina OR coalesce(nome_macchina, '') = '') " +
                                   "ORDER BY (nome_macchina = @macchina) DESC NULLS LAST LIMIT 1";
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using var comando = CreaComando(sql, connessione, null, ("proprieta", PARAMETRO_CARTELLA_CONDIVISA), ("macchina", pNomeMacchina ?? ""));
                var percorso = await comando.ExecuteScalarAsync().ConfigureAwait(false) as string;
                if (string.IsNullOrEmpty(percorso))
                    return new CErrorResult<string>($"Cartella condivisa non configurata nell'archivio {this}");
                return new CSuccessResult<string>(percorso);
            }
            catch (Exception ex)
            {
                return CreaErrore<string>(ex, "la lettura della cartella condivisa");
            }
        }

        /// <summary>Paths of the administrators' signature images.</summary>
        public Task<CResult<List<string>>> GetImmaginiFirmeAmministratori() =>
            LeggiElencoStringheAsync("SELECT DISTINCT percorso_firma FROM amministratori WHERE coalesce(percorso_firma, '') <> ''", "la lettura delle firme degli amministratori");

        /// <summary>Paths of the condominiums' cover images.</summary>
        public Task<CResult<List<string>>> GetImmaginiCopertineCondomini() =>
            LeggiElencoStringheAsync("SELECT DISTINCT percorso_copertina FROM condomini WHERE coalesce(percorso_copertina, '') <> ''", "la lettura delle copertine dei condomini");

        /// <summary>Digits of a phone number without the Italian prefix (0039/39 before at least 9 digits).</summary>
        private static string NormalizzaNumeroTelefono(string pNumero) =>
            Regex.Replace(Regex.Replace(pNumero ?? "", @"\D", ""), @"^(0039|39)(\d{9,})$", "$2");

        /// <summary>
        /// Contacts whose phone or mobile number is the given one (compared on digits only, without
        /// the Italian prefix), each with its condominiums.
        /// </summary>
        public async Task<CResult<List<CAnagraficaGeco>>> getAnagraficheGecoDaTelefono(string pNumeroTelefono)
        {
            try
            {
                var numero = NormalizzaNumeroTelefono(pNumeroTelefono);
                var anagrafiche = new List<CAnagraficaGeco>();
                if (numero.Length == 0) return new CSuccessResult<List<CAnagraficaGeco>>(anagrafiche);

                const string normalizzaTelefono = @"regexp_replace(regexp_replace(coalesce(a.telefono, ''), '\D', '', 'g'), '^(0039|39)(\d{9,})$', '\2')";
                const string normalizzaCellulare = @"regexp_replace(regexp_replace(coalesce(a.cellulare, ''), '\D', '', 'g'), '^(0039|39)(\d{9,})$', '\2')";
                string sql = "SELECT a.id, a.nome, a.cognome, a.ragione_sociale, c.id, c.nome FROM anagrafiche a " +
                             "LEFT JOIN condomini_anagrafiche ca ON ca.id_anagrafica = a.id " +
                             "LEFT JOIN condomini c ON c.id = ca.id_condominio " +
                             $"WHERE {normalizzaTelefono} = @numero OR {normalizzaCellulare} = @numero " +
                             "ORDER BY a.id, c.nome";
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using var comando = CreaComando(sql, connessione, null, ("numero", numero));
                using var reader = await comando.ExecuteReaderAsync().ConfigureAwait(false);
                var perId = new Dictionary<int, CAnagraficaGeco>();
                while (await reader.ReadAsync().ConfigureAwait(false))
                {
                    int id = Convert.ToInt32(reader.GetValue(0));
                    if (!perId.TryGetValue(id, out var anagrafica))
                    {
                        anagrafica = new CAnagraficaGeco
                        {
                            id = id,
                            nome = LeggiStringa(reader, 1),
                            cognome = LeggiStringa(reader, 2),
                            ragione_sociale = LeggiStringa(reader, 3),
                        };
                        perId.Add(id, anagrafica);
                        anagrafiche.Add(anagrafica);
                    }
                    if (!reader.IsDBNull(4))
                        anagrafica.condomini.Add(new CCondominioGeco { id = Convert.ToInt32(reader.GetValue(4)), nome = LeggiStringa(reader, 5) });
                }
                return new CSuccessResult<List<CAnagraficaGeco>>(anagrafiche);
            }
            catch (Exception ex)
            {
                return CreaErrore<List<CAnagraficaGeco>>(ex, $"la ricerca delle anagrafiche con numero '{pNumeroTelefono}'");
            }
        }

        /// <summary>
        /// Writes a new licence into the archive (anagrafica_licenze) and, in the same transaction,
        /// the parametri flag 'InviaCondominiCrm' (S/N) that asks the gestionale to send its
        /// condominiums to the CRM under the new licence.
        /// </summary>
        public async Task<CResult<bool>> SetDatiLicenzaGeco(string pCodiceCliente, string pCodiceControlloOnline, bool pInviaCondominiAlCrm)
        {
            try
            {
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using var transazione = connessione.BeginTransaction();
                using (var comando = CreaComando("UPDATE anagrafica_licenze SET codice_cliente = @codice, codice_controllo_online = @controllo", connessione, transazione,
                           ("codice", pCodiceCliente), ("controllo", pCodiceControlloOnline)))
                {
                    if (await comando.ExecuteNonQueryAsync().ConfigureAwait(false) == 0)
                        return new CErrorResult<bool>($"Nessun dato di licenza presente nell'archivio {this}");
                }
                await ScriviParametroLauncherAsync(connessione, transazione, PARAMETRO_INVIA_CONDOMINI_CRM, pInviaCondominiAlCrm ? "S" : "N", true).ConfigureAwait(false);
                transazione.Commit();
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return CreaErrore<bool>(ex, "la scrittura dei dati di licenza");
            }
        }

        /// <summary>Updates (or adds) a launcher row of parametri, in valore_booleano or valore_stringa.</summary>
        private static async Task ScriviParametroLauncherAsync(NpgsqlConnection pConnessione, NpgsqlTransaction pTransazione, string pNomeProprieta, string pValore, bool pBooleano)
        {
            string colonna = pBooleano ? "valore_booleano" : "valore_stringa";
            var parametri = new (string, object)[] { ("gruppo", GRUPPO_PARAMETRI_LAUNCHER), ("proprieta", pNomeProprieta), ("valore", pValore) };
            using (var aggiorna = CreaComando($"UPDATE parametri SET {colonna} = @valore WHERE gruppo = @gruppo AND nome_proprieta = @proprieta", pConnessione, pTransazione, parametri))
            {
                if (await aggiorna.ExecuteNonQueryAsync().ConfigureAwait(false) > 0) return;
            }
            using var inserisci = CreaComando($"INSERT INTO parametri (gruppo, nome_proprieta, {colonna}) VALUES (@gruppo, @proprieta, @valore)", pConnessione, pTransazione, parametri);
            await inserisci.ExecuteNonQueryAsync().ConfigureAwait(false);
        }

        /// <summary>The launcher's settings shared by all PCs (JSON in parametri); Data is null when none are saved yet.</summary>
        public async Task<CResult<CParametriLauncherGlobali>> GetParametriGlobaliLauncher()
        {
            try
            {
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using var comando = CreaComando("SELECT valore_stringa FROM parametri WHERE gruppo = @gruppo AND nome_proprieta = @proprieta LIMIT 1", connessione, null,
                    ("gruppo", GRUPPO_PARAMETRI_LAUNCHER), ("proprieta", PARAMETRO_GLOBALI_LAUNCHER));
                var json = await comando.ExecuteScalarAsync().ConfigureAwait(false) as string;
                var parametri = string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<CParametriLauncherGlobali>(json);
                return new CSuccessResult<CParametriLauncherGlobali>(parametri);
            }
            catch (Exception ex)
            {
                return CreaErrore<CParametriLauncherGlobali>(ex, "la lettura dei parametri globali del launcher");
            }
        }

        public async Task<CResult<bool>> SalvaParametriGlobaliLauncher(CParametriLauncherGlobali pParametri)
        {
            try
            {
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using var transazione = connessione.BeginTransaction();
                await ScriviParametroLauncherAsync(connessione, transazione, PARAMETRO_GLOBALI_LAUNCHER, JsonConvert.SerializeObject(pParametri ?? new CParametriLauncherGlobali()), false).ConfigureAwait(false);
                transazione.Commit();
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return CreaErrore<bool>(ex, "il salvataggio dei parametri globali del launcher");
            }
        }

        #endregion

        #region Log chiamate VoIP

        private const string SQL_CREA_TABELLA_VOIP_LOG =
            "CREATE TABLE IF NOT EXISTS log_chiamate_voip (" +
            "id serial PRIMARY KEY, tipo integer NOT NULL, data_ora timestamp NOT NULL, numero_chiamante text, " +
            "id_anagrafica integer, nome text, cognome text, ragione_sociale text, id_client text, " +
            "os_user text, pc_name text, ip_receiver text, interno text)";

        /// <summary>
        /// Creates the call-log database (if missing) from a connection to the system database; from
        /// then on this object works on the new database, so CreaTabellaVoipLog creates its table there.
        /// </summary>
        public async Task<CResult<bool>> CreaDbVoipLog(string pNomeDb)
        {
            var esiste = await EsisteDatabase(pNomeDb).ConfigureAwait(false);
            if (esiste.Failure) return esiste;
            if (!esiste.Data)
            {
                var creazione = await CreaDatabase(pNomeDb).ConfigureAwait(false);
                if (creazione.Failure) return creazione;
            }
            _parametri.Database = pNomeDb;
            return new CSuccessResult<bool>(true);
        }

        /// <summary>Creates the table log_chiamate_voip in this database when it is missing.</summary>
        public async Task<CResult<bool>> CreaTabellaVoipLog()
        {
            try
            {
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using var comando = CreaComando(SQL_CREA_TABELLA_VOIP_LOG, connessione);
                await comando.ExecuteNonQueryAsync().ConfigureAwait(false);
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return CreaErrore<bool>(ex, "la creazione della tabella log_chiamate_voip");
            }
        }

        /// <summary>Adds the calls to log_chiamate_voip (created first if missing), all or none.</summary>
        public async Task<CResult<bool>> InserisciLogChiamateVoip(List<CLogChiamateVoip> pChiamate)
        {
            try
            {
                using var connessione = await ApriConnessioneAsync().ConfigureAwait(false);
                using var transazione = connessione.BeginTransaction();
                using (var crea = CreaComando(SQL_CREA_TABELLA_VOIP_LOG, connessione, transazione))
                    await crea.ExecuteNonQueryAsync().ConfigureAwait(false);
                const string sql = "INSERT INTO log_chiamate_voip (tipo, data_ora, numero_chiamante, id_anagrafica, nome, cognome, ragione_sociale, id_client, os_user, pc_name, ip_receiver, interno) " +
                                   "VALUES (@tipo, @data_ora, @numero_chiamante, @id_anagrafica, @nome, @cognome, @ragione_sociale, @id_client, @os_user, @pc_name, @ip_receiver, @interno)";
                foreach (var c in pChiamate ?? new List<CLogChiamateVoip>())
                {
                    using var comando = CreaComando(sql, connessione, transazione,
                        ("tipo", (int)c.tipo), ("data_ora", c.data_ora), ("numero_chiamante", c.numero_chiamante), ("id_anagrafica", c.id_anagrafica),
                        ("nome", c.nome), ("cognome", c.cognome), ("ragione_sociale", c.ragione_sociale), ("id_client", c.id_client),
                        ("os_user", c.os_user), ("pc_name", c.pc_name), ("ip_receiver", c.ip_receiver), ("interno", c.interno));
                    await comando.ExecuteNonQueryAsync().ConfigureAwait(false);
                }
                transazione.Commit();
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return CreaErrore<bool>(ex, "l'inserimento nel log delle chiamate VoIP");
            }
        }

        #endregion

        #region Backup e restore

        /// <summary>
        /// Full path of a PostgreSQL client program: the copy beside the launcher (pgsql\bin), then the
        /// newest PostgreSQL installed under Program Files, else the bare name, looked up in PATH.
        /// </summary>
        public static string GetPercorsoStrumentoPostgres(string pNome)
        {
            string nomeFile = Path.DirectorySeparatorChar == '\\' ? pNome + ".exe" : pNome;
            var candidati = new List<string> { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pgsql", "bin", nomeFile) };
            var cartelleProgrammi = new[] { Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) };
            foreach (var programmi in cartelleProgrammi.Where(c => !string.IsNullOrEmpty(c)).Distinct())
            {
                var radice = Path.Combine(programmi, "PostgreSQL");
                if (!Directory.Exists(radice)) continue;
                candidati.AddRange(Directory.GetDirectories(radice)
                    .OrderByDescending(d => double.TryParse(Path.GetFileName(d), NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : 0)
                    .Select(d => Path.Combine(d, "bin", nomeFile)));
            }
            return candidati.FirstOrDefault(File.Exists) ?? nomeFile;
        }

        /// <summary>One argument of a command line, quoted when it holds blanks or quotes.</summary>
        private static string QuotaArgomento(string pArgomento)
        {
            if (!string.IsNullOrEmpty(pArgomento) && pArgomento.IndexOfAny(new[] { ' ', '\t', '"' }) < 0) return pArgomento;
            var sb = new StringBuilder("\"");
            int barre = 0;
            foreach (char c in pArgomento ?? "")
            {
                if (c == '\\') { barre++; continue; }
                sb.Append('\\', c == '"' ? barre * 2 + 1 : barre);
                barre = 0;
                sb.Append(c);
            }
            sb.Append('\\', barre * 2).Append('"');
            return sb.ToString();
        }

        /// <summary>Connection arguments of pg_dump/pg_restore; the password goes in PGPASSWORD, never on the command line.</summary>
        private List<string> GetArgomentiConnessione() => new List<string>
        {
            "--host=" + (string.IsNullOrEmpty(_parametri.Host) ? "localhost" : _parametri.Host),
            "--port=" + _parametri.Port.ToString(CultureInfo.InvariantCulture),
            "--username=" + _parametri.Username,
            "--no-password",
        };

        /// <summary>
        /// Runs pg_dump or pg_restore, passing each line it writes to pRigaOutput and the command line
        /// (without password) to pRigaComando. Returns the exit code and the error lines written.
        /// </summary>
        private async Task<(int codiceUscita, string errori)> EseguiStrumentoPostgresAsync(string pStrumento, List<string> pArgomenti, Action<string> pRigaOutput, Action<string> pRigaComando)
        {
            string eseguibile = GetPercorsoStrumentoPostgres(pStrumento);
            string argomenti = string.Join(" ", pArgomenti.Select(QuotaArgomento));
            pRigaComando?.Invoke($"{eseguibile} {argomenti}");

            var psi = new ProcessStartInfo(eseguibile, argomenti)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            psi.EnvironmentVariables["PGPASSWORD"] = _parametri.Password ?? "";

            var righeErrore = new List<string>();
            var ultimeRighe = new Queue<string>();
            using var processo = new Process { StartInfo = psi };
            DataReceivedEventHandler gestore = (s, e) =>
            {
                if (e.Data == null) return;
                lock (righeErrore)
                {
                    if (CMessaggioLog.DaRigaStrumentoPostgres(e.Data).Gravita == Varie.Logging.EnumGravita.Error) righeErrore.Add(e.Data);
                    ultimeRighe.Enqueue(e.Data);
                    if (ultimeRighe.Count > 5) ultimeRighe.Dequeue();
                }
                pRigaOutput?.Invoke(e.Data);
            };
            processo.OutputDataReceived += gestore;
            processo.ErrorDataReceived += gestore;
            processo.Start();
            processo.BeginOutputReadLine();
            processo.BeginErrorReadLine();
            // WaitForExit() without a timeout also waits for the last output lines.
            await Task.Run(() => processo.WaitForExit()).ConfigureAwait(false);
            lock (righeErrore)
            {
                var errori = righeErrore.Count > 0 ? righeErrore : ultimeRighe.ToList();
                return (processo.ExitCode, string.Join(Environment.NewLine, errori));
            }
        }

        /// <summary>Backup of a gestionale's archive (this database) into pFileBackup; Data is the file written.</summary>
        public Task<CResult<string>> BackupPostgreSQL(CConfigurazioneGestionale pGestionale, string pFileBackup, bool pSoloStruttura)
        {
            CUtility.GetLogger()?.LogMessage($"Backup dell'archivio {this} del gestionale '{pGestionale?.Descrizione}' in '{pFileBackup}'", Varie.Logging.EnumGravita.OK);
            return BackupPostgreSQL(pFileBackup, pSoloStruttura);
        }

        /// <summary>
        /// Backup of this database with pg_dump, in its custom format (the one pg_restore reads), into
        /// pFileBackup (an existing file is replaced only when the new backup is complete); pSoloStruttura
        /// leaves out the data. Data is the full path of the file written.
        /// </summary>
        public async Task<CResult<string>> BackupPostgreSQL(string pFileBackup, bool pSoloStruttura, Action<string> pRigaOutput = null, Action<string> pRigaComando = null)
        {
            string file = null;
            try
            {
                if (string.IsNullOrEmpty(pFileBackup)) return new CErrorResult<string>("File di backup non indicato");
                file = Path.GetFullPath(pFileBackup);
                Directory.CreateDirectory(Path.GetDirectoryName(file));

                var argomenti = GetArgomentiConnessione();
                string fileParziale = file + ".parziale";
                argomenti.AddRange(new[] { "--format=custom", "--verbose", "--file=" + fileParziale });
                if (pSoloStruttura) argomenti.Add("--schema-only");
                argomenti.Add("--dbname=" + _parametri.Database);
                var (codiceUscita, errori) = await EseguiStrumentoPostgresAsync("pg_dump", argomenti, pRigaOutput, pRigaComando).ConfigureAwait(false);
                if (codiceUscita != 0)
                {
                    if (File.Exists(fileParziale)) File.Delete(fileParziale);
                    return new CErrorResult<string>($"Backup di {this} non riuscito (pg_dump, codice {codiceUscita}): {errori}");
                }
                if (File.Exists(file)) File.Delete(file);
                File.Move(fileParziale, file);
                return new CSuccessResult<string>(file);
            }
            catch (Exception ex)
            {
                return new CErrorResult<string>($"Errore durante il backup di {this} in '{file ?? pFileBackup}': {GetMessaggioErrore(ex)}");
            }
        }

        /// <summary>
        /// Restore of a pg_dump backup (custom format) into this database with pg_restore.
        /// pPulisci drops the backup's objects before creating them again (restore over an existing
        /// archive); pNoOwner leaves the objects to the connected user; pRuolo, when given, is the
        /// role the restore runs as.
        /// </summary>
        public async Task<CResult<bool>> RestorePostgreSQL(string pFileBackup, bool pPulisci, bool pNoOwner, string pRuolo, Action<string> pRigaOutput = null, Action<string> pRigaComando = null)
        {
            try
            {
                if (!File.Exists(pFileBackup)) return new CErrorResult<bool>($"Il file di backup '{pFileBackup}' non esiste");
                var argomenti = GetArgomentiConnessione();
                argomenti.AddRange(new[] { "--dbname=" + _parametri.Database, "--verbose" });
                if (pPulisci) argomenti.AddRange(new[] { "--clean", "--if-exists" });
                if (pNoOwner) argomenti.Add("--no-owner");
                if (!string.IsNullOrEmpty(pRuolo)) argomenti.Add("--role=" + pRuolo);
                argomenti.Add(Path.GetFullPath(pFileBackup));
                var (codiceUscita, errori) = await EseguiStrumentoPostgresAsync("pg_restore", argomenti, pRigaOutput, pRigaComando).ConfigureAwait(false);
                if (codiceUscita != 0)
                    return new CErrorResult<bool>($"Ripristino di {this} non riuscito (pg_restore, codice {codiceUscita}): {errori}");
                return new CSuccessResult<bool>(true);
            }
            catch (Exception ex)
            {
                return new CErrorResult<bool>($"Errore durante il ripristino di {this} da '{pFileBackup}': {GetMessaggioErrore(ex)}");
            }
        }

        #endregion
    }
}
