using System.Diagnostics;
using DalriNixCommon;
using Npgsql;
using TLauncher.Database;
using TLauncher.Varie.GestioneBackup;
using Xunit;

namespace TLauncher.Tests
{
    /// <summary>
    /// Backup and restore on this machine's PostgreSQL (127.0.0.1:5432): a role for the tests is made through the
    /// postgres OS user (the tests run as root), then every connection uses that role over TCP.
    /// </summary>
    public sealed class PostgresDiProva : IDisposable
    {
        public const string Server = "127.0.0.1";
        public const string Porta = "5432";
        public const string Utente = "tlauncher_test";
        public const string Password = "tlauncher_test";

        /// <summary>
        /// Every name handed out by NuovoNome goes here, whether or not it was created, so Dispose
        /// can drop it.
        /// </summary>
        private readonly List<string> _database = new List<string>();

        /// <summary>The server is started and the role made once per test run, whatever the number of fixtures.</summary>
        private static readonly Lazy<int> _ruolo = new Lazy<int>(() =>
        {
            if (!Raggiungibile()) Esegui("service", "postgresql start");
            // The DO block is fed on standard input. It alters the role when it exists and creates
            // it otherwise, so a rerun on the same server does not fail, and ON_ERROR_STOP turns
            // any SQL error into a non-zero exit code.
            return Esegui("runuser", "-u postgres -- psql -v ON_ERROR_STOP=1 -d postgres",
                "DO $$BEGIN IF EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'tlauncher_test') " +
                "THEN ALTER ROLE tlauncher_test LOGIN CREATEDB PASSWORD 'tlauncher_test'; " +
                "ELSE CREATE ROLE tlauncher_test LOGIN CREATEDB PASSWORD 'tlauncher_test'; END IF; END$$;");
        });

        public PostgresDiProva()
        {
            // Each fixture instance checks the cached exit code, so a failed role script fails
            // every test that uses the fixture.
            Assert.True(_ruolo.Value == 0, "creazione del ruolo di prova non riuscita");
        }

        /// <summary>
        /// Pooling=false closes the physical connection on dispose, so no idle pooled connection
        /// stays open on a test database when it is dropped.
        /// </summary>
        public static string ConnectionString(string pDatabase) =>
            $"Host={Server};Port={Porta};Database={pDatabase};Username={Utente};Password={Password};Pooling=false";

        public CParametriConnessioneDB Parametri(string pDatabase) =>
            new CParametriConnessioneDB { Server = Server, Port = Porta, User = Utente, Password = Password, Database = pDatabase };

        /// <summary>A new database with the table prova (id, nome) and three rows.</summary>
        public string CreaDatabaseConRighe()
        {
            string nome = NuovoNome("tlbk_src");
            // The database is created from the postgres database, then the table and rows are
            // added inside the new one.
            EseguiSql("postgres", $"CREATE DATABASE {nome}");
            EseguiSql(nome, "CREATE TABLE prova (id integer PRIMARY KEY, nome text NOT NULL)");
            // The third value has accented letters, so comparing the restored rows also checks
            // that text keeps its characters.
            foreach (var (id, testo) in new[] { (1, "uno"), (2, "due"), (3, "tre ùè") })
                EseguiSql(nome, "INSERT INTO prova (id, nome) VALUES (@id, @nome)", ("id", id), ("nome", testo));
            return nome;
        }

        public string NuovoNome(string pPrefisso)
        {
            // A Guid in N format has 32 hex digits; keeping the prefix length plus 13 keeps the
            // prefix, the underscore and 12 digits. For "tlbk_src" that is 8 + 13 = 21 characters.
            string nome = $"{pPrefisso}_{Guid.NewGuid():N}".Substring(0, pPrefisso.Length + 13);
            _database.Add(nome);
            return nome;
        }

        public List<string> LeggiRighe(string pDatabase)
        {
            using var connessione = new NpgsqlConnection(ConnectionString(pDatabase));
            connessione.Open();
            // Each row comes back as id and name joined by a colon, in id order, such as "1:uno".
            using var comando = new NpgsqlCommand("SELECT id || ':' || nome FROM prova ORDER BY id", connessione);
            using var reader = comando.ExecuteReader();
            var righe = new List<string>();
            while (reader.Read()) righe.Add(reader.GetString(0));
            return righe;
        }

        private static void EseguiSql(string pDatabase, string pSql, params (string, object)[] pParametri)
        {
            using var connessione = new NpgsqlConnection(ConnectionString(pDatabase));
            connessione.Open();
            using var comando = new NpgsqlCommand(pSql, connessione);
            // Each tuple adds a parameter by name, matching the @ placeholders in the SQL.
            foreach (var (nome, valore) in pParametri) comando.Parameters.AddWithValue(nome, valore);
            comando.ExecuteNonQuery();
        }

        private static bool Raggiungibile()
        {
            try
            {
                using var client = new System.Net.Sockets.TcpClient();
                return client.ConnectAsync(Server, int.Parse(Porta)).Wait(2000) && client.Connected;
            }
            catch (Exception) { return false; }
        }

        private static int Esegui(string pProgramma, string pArgomenti, string pInput = null)
        {
            // Standard input is redirected only when there is input to write.
            var psi = new ProcessStartInfo(pProgramma, pArgomenti) { UseShellExecute = false, RedirectStandardInput = pInput != null };
            using var processo = Process.Start(psi);
            if (pInput != null)
            {
                processo.StandardInput.WriteLine(pInput);
                // Closing standard input ends psql's script, so psql can run it and exit.
                processo.StandardInput.Close();
            }
            processo.WaitForExit(60000);
            return processo.ExitCode;
        }

        public void Dispose()
        {
            foreach (var nome in _database)
            {
                // WITH (FORCE) drops the database even with connections open. A failure on one
                // name is swallowed so the remaining names are still dropped.
                try { EseguiSql("postgres", $"DROP DATABASE IF EXISTS {nome} WITH (FORCE)"); }
                catch (Exception) { }
            }
        }
    }

    public class BackupTests : IClassFixture<PostgresDiProva>, IDisposable
    {
        private readonly PostgresDiProva _pg;
        /// <summary>
        /// A new folder per test instance, since xUnit builds the class once per test; Dispose
        /// deletes it with its content.
        /// </summary>
        private readonly string _cartella = Path.Combine(Path.GetTempPath(), "tlauncher_backup_" + Guid.NewGuid().ToString("N"));

        public BackupTests(PostgresDiProva pPg)
        {
            _pg = pPg;
            Directory.CreateDirectory(_cartella);
        }

        public void Dispose()
        {
            try { Directory.Delete(_cartella, true); } catch (Exception) { }
        }

        [Fact]
        public async Task Backup_e_ripristino_in_un_altro_database_riportano_le_righe()
        {
            string origine = _pg.CreaDatabaseConRighe();
            string destinazione = _pg.NuovoNome("tlbk_dst");
            var righeOutput = new List<string>();
            var gestore = new CGestoreBackupRestore();
            // Output lines raised during the backup are collected, and the test only requires that
            // there be at least one.
            gestore.DataReceivedEventHandler += (s, e) => righeOutput.Add(e.Data);

            var backup = await gestore.EseguiBackupPostgres(origine, PostgresDiProva.Utente, PostgresDiProva.Password,
                PostgresDiProva.Server, PostgresDiProva.Porta, _cartella, "prova.pgbak", false);
            Assert.True(backup.IsOk, backup.descrizione);
            string file = backup.GetdatoAggiuntivoTipizzato().NomeFileBackupCompleto;
            Assert.True(File.Exists(file));
            Assert.NotEmpty(righeOutput);

            // A new manager instance restores the file into the name reserved by NuovoNome but
            // never created.
            var restore = await new CGestoreBackupRestore().EseguiRestorePostgres(file, destinazione, PostgresDiProva.Utente, PostgresDiProva.Password,
                PostgresDiProva.Server, PostgresDiProva.Porta, true, true, null);
            Assert.True(restore.IsOk, restore.descrizione);
            Assert.Equal(new[] { "1:uno", "2:due", "3:tre ùè" }, _pg.LeggiRighe(destinazione));

            // Connecting to a database that was never created must fail within 5000 ms, with a
            // message containing the missing-database code.
            var inesistente = await new CDatabase(PostgresDiProva.ConnectionString(_pg.NuovoNome("tlbk_no"))).getConnectionWithTimeout(5000);
            Assert.True(inesistente.Failure);
            Assert.Contains(CDatabase.CODICE_ERRORE_DB_INESISTENTE, inesistente.GetMessage());
        }

        [Fact]
        public async Task Backup_schedulato_due_volte_con_ritenzione_uno_lascia_un_file()
        {
            string origine = _pg.CreaDatabaseConRighe();
            // A file in the same folder whose name does not start with the source database's name;
            // it must survive the retention clean-up.
            string altroArchivio = Path.Combine(_cartella, "altro_20240101_000000.pgbak");
            File.WriteAllText(altroArchivio, "non toccare");
            var notifiche = new List<EsitoOperazioneEnum>();
            var gestore = new CGestoreBackupRestore
            {
                CallBacks = new CGestoreBackupRestore.CBackupRestoreCallbacks
                {
                    OnNotifica = (esito, titolo, messaggio, chiusuraSuClick) => notifiche.Add(esito),
                },
            };

            // Retention is 1. The first run takes its type from the integer conversion of 0, and
            // the second names ETipoBackup.Locale directly.
            var primo = await gestore.EseguiBackupSchedulato(_pg.Parametri(origine), _cartella, 1, CGestoreBackupRestore.ConvertiIntAETipoBackup(0));
            Assert.True(primo.IsOk, primo.descrizione);
            // Just over one second passes, so the two runs start in different seconds.
            await Task.Delay(1100);
            var secondo = await gestore.EseguiBackupSchedulato(_pg.Parametri(origine), _cartella, 1, ETipoBackup.Locale);
            Assert.True(secondo.IsOk, secondo.descrizione);

            var backups = Directory.GetFiles(_cartella, origine + "_*");
            // Of the files named after the source database, only the second backup may remain, and
            // the first must be gone.
            Assert.Equal(new[] { secondo.GetdatoAggiuntivoTipizzato().NomeFileBackupCompleto }, backups);
            Assert.False(File.Exists(primo.GetdatoAggiuntivoTipizzato().NomeFileBackupCompleto));
            Assert.True(File.Exists(altroArchivio));
            // The last notification raised through the callbacks reports success.
            Assert.Equal(EsitoOperazioneEnum.Ok, notifiche.Last());
        }
    }
}
