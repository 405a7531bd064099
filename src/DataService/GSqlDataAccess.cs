using System;
using System.Data;
using Npgsql;

namespace VALRELIO.Runtime.DataService
{
    /// <summary>
    /// Runs statements on one PostgreSQL database through Npgsql. Between OpenDatabase and
    /// CloseDatabase it holds one connection, and between BeginTrans and Commit or RollBack every
    /// statement runs in that transaction.
    /// </summary>
    public class GSqlDataAccess
    {
        private string _connectionString;
        private NpgsqlConnection _connection = null;
        private NpgsqlTransaction _transaction = null;

        static GSqlDataAccess()
        {
            // TIME fields are sent as DbType.DateTime to timestamp columns, whatever their kind.
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
        }

        public GSqlDataAccess(string connectionString)
        {
            this._connectionString = connectionString;
        }

        public void OpenDatabase()
        {
            this._connection = new NpgsqlConnection(this._connectionString);
            this._connection.Open();
        }

        public void CloseDatabase()
        {
            if (this._transaction != null) this._transaction.Dispose();
            this._transaction = null;
            this._connection.Dispose();
            this._connection = null;
        }

        public void BeginTrans()
        {
            this._transaction = this._connection.BeginTransaction();
        }

        public void Commit()
        {
            this._transaction.Commit();
            this._transaction = null;
        }

        public void RollBack()
        {
            this._transaction.Rollback();
            this._transaction = null;
        }

        private NpgsqlCommand DoCreateCommand(string sql, DataParameter[] parameters)
        {
            NpgsqlCommand command = new NpgsqlCommand(sql, this._connection, this._transaction);
            for (int i = 0; i < parameters.Length; i++)
            {
                NpgsqlParameter parameter = new NpgsqlParameter();
                parameter.ParameterName = parameters[i].ParameterName;
                parameter.DbType = parameters[i].DbType;
                parameter.Value = parameters[i].Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>
        /// PostgreSQL folds unquoted names to lower case, so the columns are handed back in upper
        /// case, as the statements write them.
        /// </summary>
        public DataSet SelectDataSet(string sql, DataParameter[] parameters)
        {
            DataSet dataSet = new DataSet();
            using (NpgsqlCommand command = DoCreateCommand(sql, parameters))
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
            {
                adapter.Fill(dataSet);
            }
            foreach (DataColumn column in dataSet.Tables[0].Columns)
            {
                column.ColumnName = column.ColumnName.ToUpperInvariant();
            }
            return dataSet;
        }

        /// <summary>
        /// Returns the number of rows the statement affected.
        /// </summary>
        public int ExecuteNonQuery(string sql, DataParameter[] parameters)
        {
            using (NpgsqlCommand command = DoCreateCommand(sql, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Gives the next number of the named sequence, starting at 1. It runs on its own
        /// connection, outside any transaction.
        /// </summary>
        public static long GetNextSequence(string name)
        {
            string sql = "INSERT INTO T_SEQUENCE(F_NAME, F_VALUE) VALUES(:F_NAME, 1) ON CONFLICT (F_NAME) DO UPDATE SET F_VALUE=T_SEQUENCE.F_VALUE+1 RETURNING F_VALUE";
            DataParameter param = new DataParameter();
            param.ParameterName = ":F_NAME";
            param.Value = name;
            GSqlDataAccess dataAccess = GSqlDataAccessFactory.GetSequenceDataAccess();
            dataAccess.OpenDatabase();
            try
            {
                DataSet set = dataAccess.SelectDataSet(sql, new DataParameter[] { param });
                return Convert.ToInt64(set.Tables[0].Rows[0][0]);
            }
            finally
            {
                dataAccess.CloseDatabase();
            }
        }
    }
}
