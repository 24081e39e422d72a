/*
 * Plain display row for a running instance: process id, description, configuration id and
 * connection text.
 */
namespace TLauncher.varie.viewModels
{
    public class CDataRowIstanze
    {
        public int Pid { get; set; }
        public string Descrizione { get; set; }
        public int ConfigId { get; set; }
        public string Connessa { get; set; }
    }
}
