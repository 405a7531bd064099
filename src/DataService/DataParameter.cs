using System.Data;

namespace VALRELIO.Runtime.DataService
{
    /// <summary>
    /// One named value of a statement. The name is written as the statement writes it, such as
    /// ":F_ID".
    /// </summary>
    public class DataParameter
    {
        private string _parameterName = null;
        private object _value = null;
        private DbType _dbType = DbType.AnsiString;

        public string ParameterName
        {
            get
            {
                return this._parameterName;
            }
            set
            {
                this._parameterName = value;
            }
        }

        public object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }

        public DbType DbType
        {
            get
            {
                return this._dbType;
            }
            set
            {
                this._dbType = value;
            }
        }
    }
}
