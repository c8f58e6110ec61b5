/*
 * Keeps the program's local data in one SQLite file and lists the certificate stores. Store opens
 * a new connection for each statement, binds values positionally as $1, $2 and so on, and reads
 * every row into a list before closing. The DAO classes map rows to DTOs on top of it: keyed rows
 * are upserted through ON CONFLICT on their unique column, and header and cookie lists are
 * replaced whole. The SQL here needs the tables that Store.create makes, so create has to run
 * first. Proxy pushes the stored proxy settings into NetworkProxy. CertDAO reads X509 stores
 * directly and does not use the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Data.Sqlite;

namespace BraviNo.Core.DataAccess
{
    /// <summary>
    /// A stored row, keyed by its ID; IDs grow as rows are added.
    /// </summary>
    public interface IDataTransferObject
    {
        long ID { get; }
    }
}

namespace BraviNo.Tresi.DataAccess
{
    using BraviNo.Core.DataAccess;

    /// <summary>
    /// The local store: one SQLite file in the common application data folder "Tresi".
    /// </summary>
    public static class Store
    {
        /// <summary>
        /// The folder lies under the machine-wide application data folder, so every user of the
        /// machine shares one database.
        /// </summary>
        internal static string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tresi");

        internal static string file => Path.Combine(folder, "Tresi.db");

        /// <summary>
        /// Each call opens its own connection; callers dispose it when they are done.
        /// </summary>
        static SqliteConnection open()
        {
            var con = new SqliteConnection("Data Source=" + file);
            con.Open();
            return con;
        }

        /// <summary>
        /// Parameters are named from their 1-based position, and null becomes DBNull.Value so that
        /// it binds as SQL NULL. Example: the values ("a", null) bind $1 = "a" and $2 = NULL.
        /// </summary>
        static SqliteCommand command(SqliteConnection con, string sql, object[] values)
        {
            var cmd = con.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("$" + (i + 1), values[i] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>
        /// Runs sql with values bound to $1, $2, ...; returns the new row's ID for an insert.
        /// </summary>
        internal static long execute(string sql, params object[] values)
        {
            // The statement and the rowid query share one connection because last_insert_rowid
            // belongs to a connection, and cmd has to run before it is read.
            using (var con = open())
            using (var cmd = command(con, sql, values))
            {
                cmd.ExecuteNonQuery();
                using (var last = command(con, "SELECT last_insert_rowid()", new object[0]))
                    return (long)last.ExecuteScalar();
            }
        }

        /// <summary>
        /// Every row is read into the list before the reader and connection are disposed, so the
        /// result stays usable afterwards; no rows gives an empty list.
        /// </summary>
        internal static List<T> query<T>(string sql, Func<SqliteDataReader, T> read, params object[] values)
        {
            using (var con = open())
            using (var cmd = command(con, sql, values))
            using (var reader = cmd.ExecuteReader())
            {
                var rows = new List<T>();
                while (reader.Read()) rows.Add(read(reader));
                return rows;
            }
        }

        /// <summary>
        /// A NULL column reads as an empty string, so DTO strings read by the DAOs below are never
        /// null.
        /// </summary>
        internal static string text(SqliteDataReader r, int i) => r.IsDBNull(i) ? "" : r.GetString(i);

        /// <summary>
        /// Creates the folder and the tables that are missing.
        /// </summary>
        internal static void create()
        {
            // The folder must exist before SQLite can create the file in it. IF NOT EXISTS makes
            // create repeatable, and the single command carries several statements.
            Directory.CreateDirectory(folder);
            // The UNIQUE columns uri, name, purpose and key are what the ON CONFLICT upserts in
            // this file rely on; without them those inserts would fail.
            execute(@"CREATE TABLE IF NOT EXISTS UriHistory (ID INTEGER PRIMARY KEY AUTOINCREMENT, uri TEXT NOT NULL UNIQUE, conInfo TEXT);
CREATE TABLE IF NOT EXISTS UserAgents (ID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NOT NULL UNIQUE, agent TEXT);
CREATE TABLE IF NOT EXISTS HttpHeaders (ID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, value TEXT);
CREATE TABLE IF NOT EXISTS Cookies (ID INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT, value TEXT, domain TEXT, path TEXT);
CREATE TABLE IF NOT EXISTS BasicAuth (ID INTEGER PRIMARY KEY AUTOINCREMENT, purpose TEXT NOT NULL UNIQUE, username TEXT, password TEXT, domain TEXT);
CREATE TABLE IF NOT EXISTS Settings (ID INTEGER PRIMARY KEY AUTOINCREMENT, key TEXT NOT NULL UNIQUE, value TEXT);");
        }

        /// <summary>
        /// A key that is not stored gives the fallback, while a key stored with a NULL value gives
        /// "".
        /// </summary>
        internal static string setting(string key, string fallback = "")
        {
            var found = query("SELECT value FROM Settings WHERE key = $1", r => text(r, 0), key);
            return found.Count == 0 ? fallback : found[0];
        }

        internal static void setSetting(string key, string value)
        {
            // Writing an existing key updates its value in place, so each key has at most one row.
            execute("INSERT INTO Settings (key, value) VALUES ($1, $2) ON CONFLICT(key) DO UPDATE SET value = excluded.value", key, value);
        }
    }

    [Serializable]
    public class UriHistoryDTO : IDataTransferObject
    {
        public long ID { get; set; }
        public string uri;
        /// <summary>
        /// The ConnectionInfo as JSON.
        /// </summary>
        public string conInfo;
    }

    public class UriHistoryDAO
    {
        /// <summary>
        /// Read again at each enumeration, so it stays current.
        /// </summary>
        public IEnumerable<UriHistoryDTO> allUriHistory
        {
            get
            {
                // As an iterator this runs the query again each time it is enumerated; the whole
                // query completes before the first entry is yielded.
                foreach (var dto in Store.query("SELECT ID, uri, conInfo FROM UriHistory", r => new UriHistoryDTO { ID = r.GetInt64(0), uri = Store.text(r, 1), conInfo = Store.text(r, 2) }))
                    yield return dto;
            }
        }

        /// <summary>
        /// Adds the entry, or replaces the stored one of the same URI.
        /// </summary>
        public void save(UriHistoryDTO dto)
        {
            // An existing uri keeps its row and only gets the new conInfo.
            dto.ID = Store.execute("INSERT INTO UriHistory (uri, conInfo) VALUES ($1, $2) ON CONFLICT(uri) DO UPDATE SET conInfo = excluded.conInfo", dto.uri, dto.conInfo);
        }
    }

    [Serializable]
    public class UserAgentsDTO : IDataTransferObject
    {
        public long ID { get; set; }
        public string name;
        public string agent;
    }

    public class UserAgentsDAO
    {
        /// <summary>
        /// No ORDER BY is given, so the order of the agents is whatever SQLite returns.
        /// </summary>
        public IEnumerable<UserAgentsDTO> allUserAgents =>
            Store.query("SELECT ID, name, agent FROM UserAgents", r => new UserAgentsDTO { ID = r.GetInt64(0), name = Store.text(r, 1), agent = Store.text(r, 2) });
    }

    [Serializable]
    public class HttpHeadersDTO : IDataTransferObject
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class HttpHeadersDAO
    {
        /// <summary>
        /// Ordering by ID gives the order in which saveAll inserted the headers, because
        /// AUTOINCREMENT IDs only grow.
        /// </summary>
        public IEnumerable<HttpHeadersDTO> allHeaders =>
            Store.query("SELECT ID, name, value FROM HttpHeaders ORDER BY ID", r => new HttpHeadersDTO { ID = r.GetInt64(0), Name = Store.text(r, 1), Value = Store.text(r, 2) });

        /// <summary>
        /// Replaces every stored header with headers.
        /// </summary>
        public void saveAll(IEnumerable<HttpHeadersDTO> headers)
        {
            // Each statement opens its own connection and nothing wraps them in a transaction, so
            // if an insert throws, the table keeps only the headers inserted before it.
            Store.execute("DELETE FROM HttpHeaders");
            foreach (var h in headers)
                h.ID = Store.execute("INSERT INTO HttpHeaders (name, value) VALUES ($1, $2)", h.Name, h.Value);
        }

        public void CompressDB()
        {
            // VACUUM rebuilds the database file to free the space of deleted rows; it acts on the
            // whole database, not only the headers.
            Store.execute("VACUUM");
        }
    }

    [Serializable]
    public class CookieDTO : IDataTransferObject
    {
        public long ID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
    }

    public class CookieDAO
    {
        public IEnumerable<CookieDTO> allCookies =>
            Store.query("SELECT ID, name, value, domain, path FROM Cookies ORDER BY ID", r => new CookieDTO { ID = r.GetInt64(0), Name = Store.text(r, 1), Value = Store.text(r, 2), Domain = Store.text(r, 3), Path = Store.text(r, 4) });

        /// <summary>
        /// Replaces every stored cookie with cookies.
        /// </summary>
        public void saveAll(IEnumerable<CookieDTO> cookies)
        {
            // As for the headers, the table is cleared first and each cookie is written back in
            // order with its new ID.
            Store.execute("DELETE FROM Cookies");
            foreach (var c in cookies)
                c.ID = Store.execute("INSERT INTO Cookies (name, value, domain, path) VALUES ($1, $2, $3, $4)", c.Name, c.Value, c.Domain, c.Path);
        }
    }

    /// <summary>
    /// A user, password and domain, stored once per purpose ("connection" or "proxy").
    /// </summary>
    [Serializable]
    public class BasicAuthDTO : IDataTransferObject
    {
        public long ID { get; set; }
        public string username = "";
        public string password = "";
        public string domain = "";

        /// <summary>
        /// These properties read and write the same fields that BasicAuthDAO reads and saves.
        /// </summary>
        public string UserName { get { return username; } set { username = value; } }
        public string Password { get { return password; } set { password = value; } }
        public string Domain { get { return domain; } set { domain = value; } }
    }

    public class BasicAuthDAO
    {
        public BasicAuthDTO get(string purpose)
        {
            var found = Store.query("SELECT ID, username, password, domain FROM BasicAuth WHERE purpose = $1",
                r => new BasicAuthDTO { ID = r.GetInt64(0), username = Store.text(r, 1), password = Store.text(r, 2), domain = Store.text(r, 3) }, purpose);
            // A purpose with no stored row gives a new DTO with empty strings and an ID of 0, so
            // callers never get null.
            return found.Count == 0 ? new BasicAuthDTO() : found[0];
        }

        public void save(string purpose, BasicAuthDTO dto)
        {
            // One row is kept per purpose, and saving again overwrites its user, password and
            // domain.
            dto.ID = Store.execute("INSERT INTO BasicAuth (purpose, username, password, domain) VALUES ($1, $2, $3, $4) ON CONFLICT(purpose) DO UPDATE SET username = excluded.username, password = excluded.password, domain = excluded.domain",
                purpose, dto.username, dto.password, dto.domain);
        }
    }

    /// <summary>
    /// The stored web proxy: URL, on or off, and its user.
    /// </summary>
    public static class Proxy
    {
        public static string storedProxyUrl() => Store.setting("proxyUrl");

        /// <summary>
        /// Only the exact text "true" counts as on; a missing setting reads as "" and therefore as
        /// off.
        /// </summary>
        public static bool storedProxyInUse() => Store.setting("useProxy") == "true";

        public static BasicAuthDTO storedProxyUser() => new BasicAuthDAO().get("proxy");

        /// <summary>
        /// Stores the settings and puts them into NetworkProxy; a proxy that is off leaves its URL
        /// there empty, so nothing uses it.
        /// </summary>
        public static void saveProxy(string url, bool inUse, BasicAuthDTO user)
        {
            // A null URL is stored as "", so storedProxyUrl does not return null for it.
            Store.setSetting("proxyUrl", url ?? "");
            Store.setSetting("useProxy", inUse ? "true" : "false");
            new BasicAuthDAO().save("proxy", user);
            applyProxy();
        }

        public static void applyProxy()
        {
            var user = storedProxyUser();
            // When the proxy is off, the URL becomes "", but the user, password and domain are
            // still copied.
            NetworkProxy.proxyUrl = storedProxyInUse() ? storedProxyUrl() : "";
            NetworkProxy.proxyUser = user.username;
            NetworkProxy.proxyPass = user.password;
            NetworkProxy.proxyDomain = user.domain;
        }
    }

    /// <summary>
    /// A certificate of a store, as listed for the user to pick.
    /// </summary>
    [Serializable]
    public class CertDTO
    {
        public string issuedTo;
        public string issuedBy;
        public DateTime expires;
        public StoreName storeName;
        public StoreLocation storeLocation;
        public string thumbprint;

        public string IssuedTo => issuedTo;
        public string IssuedBy => issuedBy;
        public DateTime Expires => expires;
        /// <summary>
        /// Example: a store read at CurrentUser with the name My shows as "CurrentUser/My".
        /// </summary>
        public string Store => storeLocation + "/" + storeName;
    }

    public class CertDAO
    {
        /// <summary>
        /// Every certificate of the current user's and the machine's stores that can be opened.
        /// </summary>
        public IEnumerable<CertDTO> allCerts
        {
            get
            {
                var certs = new List<CertDTO>();
                // Every StoreLocation is paired with every StoreName. OpenExistingOnly keeps
                // stores that don't exist from being created; they throw, the catch skips them,
                // and finally closes each store.
                foreach (StoreLocation location in Enum.GetValues(typeof(StoreLocation)))
                    foreach (StoreName name in Enum.GetValues(typeof(StoreName)))
                    {
                        var store = new X509Store(name, location);
                        try
                        {
                            store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                            certs.AddRange(store.Certificates.Cast<X509Certificate2>().Select(c => new CertDTO
                            {
                                issuedTo = c.GetNameInfo(X509NameType.SimpleName, false),
                                issuedBy = c.GetNameInfo(X509NameType.SimpleName, true),
                                expires = c.NotAfter, storeName = name, storeLocation = location, thumbprint = c.Thumbprint
                            }));
                        }
                        catch (Exception) { }
                        finally { store.Close(); }
                    }
                return certs;
            }
        }

        /// <summary>
        /// The first certificate of the store that findValue finds, or null.
        /// </summary>
        public X509Certificate2 search<T>(StoreName storeName, StoreLocation storeLocation, T findValue, X509FindType findType, bool validOnly)
        {
            // Unlike allCerts, nothing is caught here, so a store that fails to open makes the
            // exception reach the caller after finally has closed the store.
            var store = new X509Store(storeName, storeLocation);
            try
            {
                store.Open(OpenFlags.ReadOnly);
                // With validOnly set, Find returns only certificates that pass validation; an
                // empty result gives null.
                var found = store.Certificates.Find(findType, findValue, validOnly);
                return found.Count == 0 ? null : found[0];
            }
            finally
            {
                store.Close();
            }
        }
    }
}
