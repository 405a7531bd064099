/*
 * Pairs one statement with the table it writes and its parameter values. All three are fixed by
 * the constructor and only readable afterwards, so an item can be queued and run later exactly as
 * built.
 */
using VALRELIO.Runtime.DataService;

namespace VALRELIO.Workflow.TaskRepositoryEngines.Actions
{
    /// <summary>
    /// One statement queued by SaveTaskAction, with the table it writes.
    /// </summary>
    public class SQLItem
    {
        private string _sql;
        private string _table;
        private DataParameter[] _parameters;

        /// <summary>
        /// The array is stored, not copied, so later changes to its elements still show through
        /// Parameters.
        /// </summary>
        public SQLItem(string sql, string table, DataParameter[] parameters)
        {
            this._sql = sql;
            this._table = table;
            this._parameters = parameters;
        }

        public string SQL
        {
            get
            {
                return this._sql;
            }
        }

        public string Table
        {
            get
            {
                return this._table;
            }
        }

        public DataParameter[] Parameters
        {
            get
            {
                return this._parameters;
            }
        }
    }
}
