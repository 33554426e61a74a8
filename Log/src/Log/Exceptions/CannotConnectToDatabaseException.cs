/*
 * Builds a database-connection failure exception tagged CANNOT_CONNECT_TO_DB, whose message
 * records the SQLite connection's connection string, state and timeout.
 */
using System.Data.Common;
using System.Data.SQLite;

namespace Log.Exceptions
{
    public class CannotConnectToDatabaseException : ApmException
    {
        public CannotConnectToDatabaseException(SQLiteConnection sqLiteConnection) : base(GetMessage(sqLiteConnection), ApmErrorType.CANNOT_CONNECT_TO_DB)
        {
        }

        /// <summary>
        /// This is static because it runs in the base-constructor call, before the instance exists.
        /// After the heading's line break, the three fields follow one another on a single line.
        /// </summary>
        private static string GetMessage(SQLiteConnection sqLiteConnection)
        {
            var text = "Canno connect to database:\r\n";
            text = text + "Connection string: '" + sqLiteConnection.ConnectionString + "'.";
            text = text + "Connection state: '" + sqLiteConnection.State + "'.";
            text = text + "Connection timeout: '" + sqLiteConnection.ConnectionTimeout + "'.";
            return text;
        }
    }
}
