/*
 * Runs a prepared SQLiteCommand against a given database file. It opens a connection to that file
 * only for the one execution. A missing file or any exception is logged as a warning and
 * swallowed, so callers never see a failure.
 */
using Dalrotia.OE.WinCore;
namespace Dalrotia.OE.ServiceHost
{
    using System;
    using System.ComponentModel.Composition;
    using System.Data.Common;
    using System.Data.SQLite;
    using System.IO;

    using Dalrotia.OE.WinCore.Utility;

    [Export(typeof(ISqLiteDataAccess))]
    public class SqLiteDataAccess : ISqLiteDataAccess
    {
        [ImportingConstructor]
        public SqLiteDataAccess()
        {
        }

        public void Write(string databaseFilePath, SQLiteCommand command)
        {
            // Checking first stops SQLite from creating a new empty database at that path when the
            // file is missing.
            if (!File.Exists(databaseFilePath))
            {
                LoggerFacade.GetCurrentClassLogger().Warn(string.Format("Could not find database file: {0}", databaseFilePath));
                return;
            }

            try
            {
                var connection = new SQLiteConnection("Data Source=" + databaseFilePath);

                // The using block disposes the connection even when ExecuteNonQuery throws.
                using (connection)
                {
                    // The command arrives without a connection and is bound to this one here,
                    // which mutates the caller's command object.
                    command.Connection = connection;
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception exception)
            {
                // Only the exception message is logged, not the stack trace.
                LoggerFacade.GetCurrentClassLogger().Warn(string.Format("Not possible write to sqlite database: {0}", exception.Message));
            }
        }
    }
}
