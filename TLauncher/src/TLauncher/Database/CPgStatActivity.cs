/*
 * Data holder whose fields mirror the columns of PostgreSQL's pg_stat_activity view: database,
 * backend pid, user, client address, start and state-change times, state and current query.
 */
using System;

namespace TLauncher.Database;

public class CPgStatActivity
{
    public int datid { get; set; }
    public string datname { get; set; }
    public int pid { get; set; }
    public int usesysid { get; set; }
    public string usename { get; set; }
    public string application_name { get; set; }
    public string client_addr { get; set; }
    public string client_hostname { get; set; }
    public int client_port { get; set; }
    public DateTime backend_start { get; set; }
    public DateTime xact_start { get; set; }
    public DateTime query_start { get; set; }
    public DateTime state_change { get; set; }
    public bool waiting { get; set; }
    public string state { get; set; }
    /// <summary>
    /// Nullable, like backend_xmin, so these can be absent.
    /// </summary>
    public int? backend_xid { get; set; }
    public int? backend_xmin { get; set; }
    public string query { get; set; }
}
