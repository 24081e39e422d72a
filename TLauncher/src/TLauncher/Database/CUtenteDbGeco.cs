/*
 * Holds a database user's guid, username and password as plain strings.
 */
using TLauncher.varie;

namespace TLauncher.Database;

public class CUtenteDbGeco
{
    public string master_guid { get; set; }
    public string username_ { get; set; }
    public string password_ { get; set; }
}
