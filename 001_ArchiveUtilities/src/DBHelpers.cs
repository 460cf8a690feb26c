/*
 * Manages SQL Server databases through SMO: checking that one exists, dropping it, creating it
 * from a script file, backing it up to a file and restoring it from one. Each public method takes
 * the server, database name and SQL login and opens its own ServerConnection. A failure returns
 * false and puts a message in the ref err string instead of throwing. DeleteDatabase and
 * CreateDatabase call ExistsDatabase first, and every exception passes through SetException so the
 * message names the operation. Each connection is closed in a finally block, so calls share no
 * state.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SqlClient;

using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace ArchiveUtilities
{
    public class DBHelpers
    {
        /// <summary>
        /// Drops the database after ending its sessions. A missing database gives false, with
        /// either a "doesn't exists" message or, if the existence check itself failed, that check's
        /// error text.
        /// </summary>
        static public bool DeleteDatabase(string sqlServer, string database, string user, string pwd, ref string err)
        {
            ServerConnection conn = null;

            try
            {
                string existsErr = String.Empty;
                // ExistsDatabase returns false both when the database is absent and when its query
                // fails; only a non-empty existsErr tells the two apart.
                if (!ExistsDatabase(sqlServer, database, user, pwd, ref existsErr))
                {
                    err = String.IsNullOrEmpty(existsErr) ? String.Format("Database '{0}' doesn't exists.", database) : existsErr;
                    return false;
                }

                conn = new ServerConnection(sqlServer, user, pwd); // connect to remote server Instancename:portnum
                Server server = new Server(conn);

                if (null == server)
                {
                    err = String.Format("A connection to SQL server {0} was not established.", sqlServer);
                    return false;
                }

                // Sessions still connected to the database would block the drop, so they are ended
                // first.
                server.KillAllProcesses(database);
                server.KillDatabase(database);

                // Pooled client connections in this process may still refer to the dropped
                // database; clearing the pools keeps later opens from reusing them.
                SqlConnection.ClearAllPools();
            }
            catch (SmoException exSmo)
            {
                SetException(exSmo, "delete", ref err);
                return false;
            }
            catch (Exception ex)
            {
                SetException(ex, "delete", ref err);
                return false;
            }
            finally
            {
                // Only an opened connection is disconnected; a failure before connecting leaves
                // conn null or closed.
                if (null != conn)
                {
                    if (conn.IsOpen)
                        conn.Disconnect();
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when master.dbo.sysdatabases has a row with this name. On any exception it
        /// returns false and fills err, so a false result with err set means the check failed, not
        /// that the database is absent.
        /// </summary>
        static public bool ExistsDatabase(string sqlServer, string database, string user, string pwd, ref string err)
        {
            bool exists = false;
            string sql = "";
            try
            {
                // The ServerConnection only supplies a connection string for a plain SqlConnection
                // and is not opened here.
                ServerConnection conn = new ServerConnection(sqlServer, user, pwd);
                sql = "select * from master.dbo.sysdatabases where name=@name";

                using (SqlConnection cn = new SqlConnection(conn.ConnectionString))
                {
                    cn.Open();

                    using (SqlCommand command = new SqlCommand(sql, cn))
                    {
                        // The name is passed as a parameter, not spliced into the SQL; a null name
                        // is sent as an empty string.
                        command.Parameters.AddWithValue("@name", (object)database ?? string.Empty);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // Only whether a row exists matters; no column is read.
                            exists = reader.HasRows;
                            reader.Close();
                        }
                    }

                    cn.Close();
                }

                return exists;
            }
            catch (Exception ex)
            {
                SetException(ex, "exists", ref err);
                return false;
            }
        }

        /// <summary>
        /// Creates an empty database and then runs the SQL text of scriptFile inside it. It refuses
        /// if the script file is missing or ExistsDatabase returns true.
        /// </summary>
        static public bool CreateDatabase(string sqlServer, string database, string user, string pwd, string scriptFile, ref string err)
        {
            ServerConnection conn = null;

            try
            {
                // The script path is checked before any server work.
                if (!File.Exists(scriptFile))
                {
                    err = String.Format("Script file '{0}' doesn't exist.", scriptFile);
                    return false;
                }

                if (ExistsDatabase(sqlServer, database, user, pwd, ref err))
                {
                    err = String.Format("Database '{0}' already exists.", database);
                    return false;
                }

                conn = new ServerConnection(sqlServer, user, pwd); // connect to remote server Instancename:portnum
                Server server = new Server(conn);

                if (null == server)
                {
                    err = String.Format("A connection to SQL server {0} was not established.", sqlServer);
                    return false;
                }

                // The connection is opened explicitly, and the finally block closes it when IsOpen
                // is true.
                server.ConnectionContext.Connect();

                Database db = new Database(server, database);
                // AutoClose off keeps the database open after its last user leaves, and
                // BrokerEnabled off leaves Service Broker disabled.
                db.AutoClose = false;
                db.BrokerEnabled = false;

                db.Create();
                db.SetOnline();

                string script = File.ReadAllText(scriptFile);
                // The whole file runs as one ExecuteNonQuery in the new database's context, after
                // SetOnline has made the database available.
                db.ExecuteNonQuery(script);
            }
            catch (SmoException exSmo)
            {
                SetException(exSmo, "create", ref err);
                return false;
            }
            catch (Exception ex)
            {
                SetException(ex, "create", ref err);
                return false;
            }
            finally
            {
                if (null != conn)
                {
                    if (conn.IsOpen)
                        conn.Disconnect();
                }
            }

            return true;
        }

        /// <summary>
        /// Restores a full backup from bakFile into the named database and places its files in
        /// master's data folder. For example, database "Sales" gets Sales.mdf and Sales_Log.ldf
        /// there. If the logical file names differ from the database name, they are renamed
        /// afterwards.
        /// </summary>
        static public bool RestoreDatabase(string sqlServer, string database, string user, string pwd, string bakFile, ref string err)
        {
            ServerConnection conn = null;

            try
            {
                conn = new ServerConnection(sqlServer, user, pwd); // connect to remote server Instancename:portnum
                Server server = new Server(conn);

                if (null == server)
                {
                    err = String.Format("A connection to SQL server {0} was not established.", sqlServer);
                    return false;
                }

                server.ConnectionContext.Connect();

                BackupDeviceItem bkpDevice = new BackupDeviceItem(bakFile, DeviceType.File);
                Restore restore = new Restore();
                // NoRecovery false leaves the database recovered and usable after the restore, and
                // ReplaceDatabase true lets it overwrite an existing database of the same name.
                restore.NoRecovery = false;
                restore.Action = RestoreActionType.Database;
                restore.ReplaceDatabase = true;

                restore.Devices.Add(bkpDevice);
                restore.Database = database;

                // Master's primary file path gives this instance's data folder, so the paths
                // stored in the backup are not used.
                string dataPath  = server.Databases["master"].PrimaryFilePath;
                string mainFile  = String.Format("{0}.mdf", database);
                string logFile   = String.Format("{0}_Log.ldf", database);
                string mainPath  = System.IO.Path.Combine(dataPath, mainFile);
                string logPath   = System.IO.Path.Combine(dataPath, logFile);

                // Handle adaptive paths

                DataTable dt = restore.ReadFileList(server);

                // ReadFileList returns one row per file in the backup, with the logical name in
                // column 0. The code moves row 0 to mainPath as the data file and row 1 to logPath
                // as the log file.
                restore.RelocateFiles.Add(
                    new RelocateFile(
                        dt.Rows[0][0].ToString(),
                        mainPath));

                restore.RelocateFiles.Add(
                    new RelocateFile(
                        dt.Rows[1][0].ToString(),
                        logPath));

                restore.SqlRestore(server);

                Database restored = server.Databases[database];
                // When the primary data file's logical name is not the database name, the data
                // file is renamed to the database name and the log to database + "_log", e.g.
                // "Sales" and "Sales_log".
                if (!restored.FileGroups["PRIMARY"].Files[0].Name.Equals(database))
                {
                    restored.FileGroups["PRIMARY"].Files[0].Rename(database);
                    restored.LogFiles[0].Rename(database + "_log");
                }
            }
            catch (SmoException exSmo)
            {
                SetException(exSmo, "restore", ref err);
                return false;
            }
            catch (Exception ex)
            {
                SetException(ex, "restore", ref err);
                return false;
            }
            finally
            {
                if (null != conn)
                {
                    if (conn.IsOpen)
                        conn.Disconnect();
                }
            }

            return true;
        }

        /// <summary>
        /// Writes a full backup of the database to bakFile and stores comment and setName as the
        /// backup set's description and name.
        /// </summary>
        static public bool BackupDatabase(string sqlServer, string database, string user, string pwd, string bakFile, string comment, string setName, ref string err)
        {
            ServerConnection conn = null;

            try
            {
                conn = new ServerConnection(sqlServer, user, pwd); // connect to remote server Instancename:portnum
                Server server = new Server(conn);

                if (null == server)
                {
                    err = String.Format("A connection to SQL server {0} was not established.", sqlServer);
                    return false;
                }

                server.ConnectionContext.Connect();

                // The expiration date is the moment of the backup, so the set is already past
                // expiry when it is written.
                DateTime expire = DateTime.Now;

                Backup backup = new Backup();
                backup.Action = BackupActionType.Database;
                backup.Database = database;
                backup.BackupSetDescription = comment;
                backup.BackupSetName = setName;
                // Initialize true overwrites the backup sets already in the file instead of
                // appending, and Incremental false makes this a full backup, not a differential
                // one.
                backup.Initialize = true;
                backup.Incremental = false;
                backup.LogTruncation = BackupTruncateLogType.Truncate;
                backup.ExpirationDate = expire;

                BackupDeviceItem bkpDevice = new BackupDeviceItem(bakFile, DeviceType.File);

                // You can take the backup and write it to a set of files as opposed to just one file. This would be useful for writing backup
                // sets to separate tape drives simultaneously. In this example we are using just one file.
                backup.Devices.Add(bkpDevice);

                // Perform the full database backup.
                backup.SqlBackup(server);

                // And drop the device
                backup.Devices.Remove(bkpDevice);
            }
            catch (SmoException exSmo)
            {
                SetException(exSmo, "backup", ref err);
                return false;
            }
            catch (Exception ex)
            {
                SetException(ex, "backup", ref err);
                return false;
            }
            finally
            {
                if (null != conn)
                {
                    if (conn.IsOpen)
                        conn.Disconnect();
                }
            }

            return true;
        }

        /// <summary>
        /// Builds err as "Exception attempting to &lt;function&gt;: &lt;message&gt;". Each loop
        /// pass overwrites err, so it ends with the innermost exception's message. For example, an
        /// outer "Restore failed" that wraps "Access denied" gives "Exception attempting to
        /// restore: Access denied".
        /// </summary>
        static public void SetException(Exception exSql, string function, ref string err)
        {
            string hdr = string.Format("Exception attempting to {0}", function);
            Exception ex = exSql;
            err = string.Format("{0}: {1}", hdr, ex.Message);

            ex = ex.InnerException;
            while (null != ex)
            {
                err = string.Format("{0}: {1}", hdr, ex.Message);
                ex = ex.InnerException;
            }
        }
    }
}
