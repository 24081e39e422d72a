// Stand-in for the remote-assistance program (a "quick support" tool) the launcher starts from its assistance menu.
// It does no remote control: it only shows that it was started, when, with which arguments (--postazione, --utente,
// --prodotto), under which process id, and a session code an operator would ask for. It writes the same on standard
// output and closes with its button, or after --chiudi-dopo SECONDI when given.
namespace AssistenzaRemota
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            string codice = new Random().Next(100_000_000, 999_999_999).ToString("### ### ###");
            int pid = System.Diagnostics.Process.GetCurrentProcess().Id;
            string argomenti = string.Join(" ", args);
            Console.WriteLine($"AssistenzaRemota (stand-in) avviato: pid {pid}, sessione {codice}, argomenti: {argomenti}");

            Application.EnableVisualStyles();
            using var finestra = new Form
            {
                Text = "Assistenza remota (stand-in)",
                ClientSize = new Size(420, 220),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false,
                StartPosition = FormStartPosition.CenterScreen,
                BackColor = Color.White,
            };
            var testo = new Label
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(12),
                Font = new Font("Segoe UI", 10F),
                Text = "Programma di assistenza remota avviato dal launcher (stand-in).\n\n" +
                       $"Avviato alle: {DateTime.Now:HH:mm:ss}\n" +
                       $"Processo: {pid}\n" +
                       $"Codice sessione: {codice}\n" +
                       $"Postazione: {Valore(args, "--postazione")}\n" +
                       $"Utente: {Valore(args, "--utente")}\n" +
                       $"Prodotto: {Valore(args, "--prodotto")}",
            };
            var chiudi = new Button { Text = "Chiudi", Dock = DockStyle.Bottom, Height = 32 };
            chiudi.Click += (s, e) => finestra.Close();
            finestra.Controls.Add(testo);
            finestra.Controls.Add(chiudi);

            if (int.TryParse(Valore(args, "--chiudi-dopo"), out int secondi) && secondi > 0)
            {
                var timer = new System.Windows.Forms.Timer { Interval = secondi * 1000 };
                timer.Tick += (s, e) => { timer.Stop(); finestra.Close(); };
                timer.Start();
            }

            Application.Run(finestra);
            return 0;
        }

        private static string Valore(string[] args, string nome)
        {
            int i = Array.IndexOf(args, nome);
            return i >= 0 && i + 1 < args.Length ? args[i + 1] : "";
        }
    }
}
