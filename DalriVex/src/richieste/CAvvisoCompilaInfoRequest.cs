/*
 * Holds a subject, an email address and a message text.
 */
namespace DalriVex.richieste
{
    public class CAvvisoCompilaInfoRequest
    {
        public string oggetto { get; set; }
        public string email { get; set; }
        public string testo { get; set; }
    }
}
