// Stand-in for Oracle.ManagedDataAccess.Client: no Oracle server or .NET Framework driver is to be
// had here, so these classes hand the work on to a MariaDB server (run in Oracle SQL mode) through
// MySqlConnector. Data Source is read as host[:port]/database.
using System;
using System.Data.Common;
using MySqlConnector;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public string DataSource
        {
            get { return Get("Data Source"); }
            set { this["Data Source"] = value; }
        }

        public string UserID
        {
            get { return Get("User Id"); }
            set { this["User Id"] = value; }
        }

        public string Password
        {
            get { return Get("Password"); }
            set { this["Password"] = value; }
        }

        private string Get(string keyword)
        {
            object value;
            return TryGetValue(keyword, out value) ? (string)value : null;
        }
    }

    public sealed class OracleException : DbException
    {
        public OracleException(int number, string message, Exception inner) : base(message, inner)
        {
            Number = number;
        }

        public int Number { get; private set; }

        internal static T Translate<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (MySqlException ex)
            {
                // Number is the MariaDB server error code from MySqlConnector, such as 1146 or
                // 1045, not the ORA error number that the real OracleException carries.
                throw new OracleException(ex.Number, ex.Message, ex);
            }
        }
    }

    public sealed class OracleConnection : IDisposable
    {
        internal readonly MySqlConnection Inner;

        public OracleConnection(string connectionString)
        {
            var oracle = new OracleConnectionStringBuilder { ConnectionString = connectionString };
            string dataSource = oracle.DataSource ?? string.Empty;
            int slash = dataSource.IndexOf('/');
            string hostPort = slash < 0 ? dataSource : dataSource.Substring(0, slash);
            int colon = hostPort.IndexOf(':');

            var mysql = new MySqlConnectionStringBuilder
            {
                Server = colon < 0 ? hostPort : hostPort.Substring(0, colon),
                Database = slash < 0 ? string.Empty : dataSource.Substring(slash + 1),
                UserID = oracle.UserID,
                Password = oracle.Password
            };
            if (colon >= 0) mysql.Port = uint.Parse(hostPort.Substring(colon + 1));
            Inner = new MySqlConnection(mysql.ConnectionString);
        }

        public void Open()
        {
            OracleException.Translate(delegate { Inner.Open(); return true; });
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public sealed class OracleCommand : IDisposable
    {
        private readonly MySqlCommand _inner;

        public OracleCommand(string commandText, OracleConnection connection)
        {
            _inner = new MySqlCommand(commandText, connection.Inner);
        }

        public int CommandTimeout
        {
            get { return _inner.CommandTimeout; }
            set { _inner.CommandTimeout = value; }
        }

        public OracleDataReader ExecuteReader()
        {
            return new OracleDataReader(OracleException.Translate(_inner.ExecuteReader));
        }

        public void Dispose()
        {
            _inner.Dispose();
        }
    }

    public sealed class OracleDataReader : IDisposable
    {
        private readonly MySqlDataReader _inner;

        internal OracleDataReader(MySqlDataReader inner)
        {
            _inner = inner;
        }

        public int FieldCount
        {
            get { return _inner.FieldCount; }
        }

        public bool Read()
        {
            return OracleException.Translate(_inner.Read);
        }

        public bool IsDBNull(int i)
        {
            return _inner.IsDBNull(i);
        }

        public object GetValue(int i)
        {
            // Values arrive in the .NET types MySqlConnector gives MariaDB columns, so an INT
            // column yields an int where the real reader returns a decimal for an Oracle NUMBER.
            return _inner.GetValue(i);
        }

        public void Dispose()
        {
            _inner.Dispose();
        }
    }
}
