using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using QUAMERA;
using Xunit;

namespace MIVENIX.Tests
{
    /// <summary>
    /// Tests that use a database and PelmenoCSv2.ini run one after the other (the ini file is shared).
    /// </summary>
    [CollectionDefinition("Database", DisableParallelization = true)]
    public class DatabaseCollection
    {
    }

    /// <summary>
    /// A fresh Firebird database in a temporary folder, built from database/schema.sql, with its photo
    /// database photos.gdb beside it (database/photos.sql), and PelmenoCSv2.ini written where the program
    /// looks for it (the application folder) so that <c>new DataConnectionMIVENIX()</c> connects to it.
    /// Needs the local server prepared by database/setup.sh (user client/client).
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        public const string Server = "localhost";
        public const string User = "client";
        public const string Password = "client";

        public string Folder { get; private set; }
        public string DataFile { get; private set; }
        public string PhotoFile { get; private set; }
        public string IniFile { get; private set; }

        /// <summary>value of DBConnect in PelmenoCSv2.ini</summary>
        public string DBConnect
        {
            get { return Server + ":" + DataFile; }
        }

        public TestDatabase()
        {
            // One GUID folder per fixture, so database files never collide between runs or with
            // leftovers.
            Folder = Path.Combine(Path.GetTempPath(), "mivenix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            DataFile = Path.Combine(Folder, "data.fdb");
            // DataConnectionMIVENIXAndPhoto replaces the file name of DBConnect with photos.gdb
            PhotoFile = Path.Combine(Folder, "photos.gdb");

            // Any PelmenoCSv2.ini already in the application folder is overwritten here and
            // deleted by Dispose, not restored.
            IniFile = QUAMERAFileNameFunctions.AddToApplicationPath("PelmenoCSv2.ini");
            // the forgotten-badge singleton keeps the connection of the first database it met
            typeof(BadgeOubliControl).GetField("_singleton", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // the passage numbers of a new database start again: the counters forget the last one they saw
            typeof(CompteurQUAMERA).GetField("_lastPassageID", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, 0L);

            // xUnit never gets an instance whose constructor threw, so it never disposes it.
            // Dispose is called here to drop whatever was created before rethrowing.
            try
            {
                createDatabase(DataFile, "schema.sql");
                createDatabase(PhotoFile, "photos.sql");
            }
            catch
            {
                Dispose();
                throw;
            }

            // The ini is written only once both databases exist, so a failed creation leaves no
            // ini pointing at them.
            File.WriteAllLines(IniFile, new[]
            {
                "[General]",
                "DBConnect=" + DBConnect,
                "User_name=" + User,
                "Password=" + Password,
                "newpass=0"
            });
        }

        /// <summary>
        /// connection made the way the programs make it: settings read from PelmenoCSv2.ini
        /// </summary>
        public DataConnectionMIVENIX Connect()
        {
            return new DataConnectionMIVENIX();
        }

        /// <summary>
        /// connection as Connect(), the example site of database/exemple.sql loaded once
        /// </summary>
        public DataConnectionMIVENIX ConnectToExampleSite()
        {
            DataConnectionMIVENIX conn = Connect();
            // The presence of INDIVIDU 101 marks the example script as already loaded. The fixture
            // is shared by all tests of a class, and the script must run only once.
            if (conn.SelectInt("select count(*) from INDIVIDU where ID = 101") == 0)
                foreach (string sql in ReadScript("exemple.sql"))
                    conn.Exec(sql);
            return conn;
        }

        public DataConnectionMIVENIXAndPhoto ConnectWithPhoto()
        {
            return new DataConnectionMIVENIXAndPhoto();
        }

        public static string ConnectionString(string file)
        {
            FbConnectionStringBuilder sb = new FbConnectionStringBuilder();
            sb.DataSource = Server;
            sb.Database = file;
            sb.UserID = User;
            sb.Password = Password;
            sb.Dialect = 3;
            // No pooling, so these direct connections leave nothing open that would block
            // DropDatabase.
            sb.Pooling = false;
            return sb.ToString();
        }

        /// <summary>
        /// statements of a script of database/: "SET TERM" lines dropped, the rest split on "^"
        /// </summary>
        public static List<string> ReadScript(string fileName)
        {
            List<string> lines = new List<string>();
            foreach (string line in File.ReadAllLines(Path.Combine(DatabaseFolder(), fileName)))
            {
                // SET TERM lines are isql directives, not SQL the provider can run. The scripts
                // use "^" as the terminator instead.
                if (!line.TrimStart().StartsWith("SET TERM", StringComparison.OrdinalIgnoreCase))
                {
                    lines.Add(line);
                }
            }

            List<string> statements = new List<string>();
            // Every "^" ends a statement, even inside a literal or a comment. Example: "create
            // table A (X int)^\n-- fin\n" gives "create table A (X int)" plus a comment-only part,
            // which is dropped.
            foreach (string part in string.Join("\n", lines.ToArray()).Split('^'))
            {
                bool onlyComments = true;
                foreach (string line in part.Split('\n'))
                {
                    string l = line.Trim();
                    if (l != "" && !l.StartsWith("--"))
                    {
                        onlyComments = false;
                    }
                }
                if (!onlyComments)
                {
                    // Comment lines inside a kept statement stay in its text. Only the outer
                    // whitespace is trimmed.
                    statements.Add(part.Trim());
                }
            }
            return statements;
        }

        /// <summary>
        /// the database/ folder of the repository, found upwards from the test's folder
        /// </summary>
        public static string DatabaseFolder()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // The loop stops at the filesystem root, whose Parent is null, and then throws.
            while (dir != null)
            {
                string candidate = Path.Combine(dir.FullName, "database");
                if (File.Exists(Path.Combine(candidate, "schema.sql")))
                {
                    return candidate;
                }
                dir = dir.Parent;
            }
            throw new DirectoryNotFoundException("database/schema.sql not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>the condition, polled until it holds or timeout_ms has passed</summary>
        public static bool waitFor(Func<bool> condition, int timeout_ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeout_ms);
            // The condition is always evaluated at least once, even with a zero timeout. After
            // each 100 ms sleep it is tried again before the deadline check, so a condition that
            // turns true right at the deadline still returns true.
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        private static void createDatabase(string file, string script)
        {
            string cs = ConnectionString(file);
            // Page size 8192, forced writes off, no overwrite: an existing file makes creation
            // fail. The GUID folder keeps the path new.
            FbConnection.CreateDatabase(cs, 8192, false, false);

            using (FbConnection connection = new FbConnection(cs))
            {
                connection.Open();
                foreach (string sql in ReadScript(script))
                {
                    // Each statement is committed on its own, so objects created by one are usable
                    // by the next.
                    using (FbTransaction transaction = connection.BeginTransaction())
                    {
                        using (FbCommand command = new FbCommand(sql, connection, transaction))
                        {
                            try
                            {
                                command.ExecuteNonQuery();
                            }
                            catch (FbException e)
                            {
                                // The message names the script and carries the failing statement.
                                throw new InvalidOperationException(script + ": " + e.Message + "\n" + sql, e);
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
        }

        public void Dispose()
        {
            // the connections of DataConnectionMIVENIX are pooled: release them before dropping
            FbConnection.ClearAllPools();
            foreach (string file in new[] { PhotoFile, DataFile })
            {
                // A database that cannot be dropped is skipped, so the other file and the folder
                // are still removed.
                try
                {
                    FbConnection.DropDatabase(ConnectionString(file));
                }
                catch (FbException)
                {
                }
            }
            // If deleting the ini throws, the folder is left in place.
            try
            {
                File.Delete(IniFile);
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
