using System;
using System.Data;
using System.Data.SqlClient;

namespace Valribex.Utilities.DataAccess.Core
{
    /// <summary>
    /// Runs one stored procedure with its parameters; the procedure's return value is kept in a
    /// return-value parameter and read through ReturnValue.
    /// </summary>
    public class DataManager : IDisposable
    {
        private const string ReturnValueParameter = "@RETURN_VALUE";
        private readonly SqlConnection _connection;
        private readonly SqlCommand _command;

        public DataManager(string procedureName, string connectionString)
        {
            _connection = new SqlConnection(connectionString);
            _command = new SqlCommand(procedureName, _connection) { CommandType = CommandType.StoredProcedure };
            Add(ReturnValueParameter, SqlDbType.Int, ParameterDirection.ReturnValue);
        }

        /// <summary>
        /// Gets the parameter of the given name.
        /// </summary>
        public SqlParameter this[string parameterName] => _command.Parameters[parameterName];

        /// <summary>
        /// The value the procedure returned, once it has run.
        /// </summary>
        public int ReturnValue => this.data<int>(ReturnValueParameter);

        public SqlParameter Add(string name, SqlDbType type, ParameterDirection direction, object value = null)
        {
            return Add(name, type, 0, direction, value);
        }

        public SqlParameter Add(string name, SqlDbType type, int size, ParameterDirection direction, object value = null)
        {
            var parameter = new SqlParameter(name, type) { Direction = direction, Value = value ?? DBNull.Value };
            if (size != 0)
                parameter.Size = size;
            return _command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Runs the procedure and returns its reader; the connection stays open until this instance
        /// is disposed.
        /// </summary>
        public SqlDataReader ExecuteReader(CommandBehavior behavior)
        {
            Open();
            return _command.ExecuteReader(behavior);
        }

        public int ExecuteNonQuery()
        {
            Open();
            return _command.ExecuteNonQuery();
        }

        private void Open()
        {
            if (_connection.State != ConnectionState.Open)
                _connection.Open();
        }

        public void Dispose()
        {
            _command.Dispose();
            _connection.Dispose();
        }
    }
}
