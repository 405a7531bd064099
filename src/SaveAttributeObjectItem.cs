/*
 * Holds one table's share of a task save as settable state: the name lists that choose its fields,
 * the SQL pieces built for it, and the values bound to them. The item computes nothing itself; it
 * keeps whatever callers set and add, and every property except Parameters starts null.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.DataService;

namespace VALRELIO.Workflow.TaskRepositoryEngines.Actions
{
    /// <summary>
    /// One table that SaveTaskAction splits a task's attributes into. Fields null takes every
    /// field that no earlier item took. FieldSQL and ParameterSQL collect an INSERT's columns and
    /// placeholders, SQL an UPDATE's assignments, and Parameters their values.
    /// </summary>
    public class SaveAttributeObjectItem
    {
        private string _table = null;
        private string[] _fields = null;
        private string[] _commonFields = null;
        /// <summary>
        /// Kept exactly as given, beside CommonFields; no code here ties the lengths of the two
        /// arrays together.
        /// </summary>
        private int[] _commonFieldSizes = null;
        private string[] _whereFields = null;
        /// <summary>
        /// These three SQL pieces start null and stay null until a caller sets them.
        /// </summary>
        private string _fieldSQL = null;
        private string _parameterSQL = null;
        private string _sql = null;
        /// <summary>
        /// The list is created with the item and has no setter, so callers fill this one list. Its
        /// order is the order in which they add values.
        /// </summary>
        private List<DataParameter> _parameters = new List<DataParameter>();

        public string Table
        {
            get
            {
                return this._table;
            }
            set
            {
                this._table = value;
            }
        }

        public string[] Fields
        {
            get
            {
                return this._fields;
            }
            set
            {
                this._fields = value;
            }
        }

        public string[] CommonFields
        {
            get
            {
                return this._commonFields;
            }
            set
            {
                this._commonFields = value;
            }
        }

        public int[] CommonFieldSizes
        {
            get
            {
                return this._commonFieldSizes;
            }
            set
            {
                this._commonFieldSizes = value;
            }
        }

        public string[] WhereFields
        {
            get
            {
                return this._whereFields;
            }
            set
            {
                this._whereFields = value;
            }
        }

        public string FieldSQL
        {
            get
            {
                return this._fieldSQL;
            }
            set
            {
                this._fieldSQL = value;
            }
        }

        public string ParameterSQL
        {
            get
            {
                return this._parameterSQL;
            }
            set
            {
                this._parameterSQL = value;
            }
        }

        public string SQL
        {
            get
            {
                return this._sql;
            }
            set
            {
                this._sql = value;
            }
        }

        public List<DataParameter> Parameters
        {
            get
            {
                return this._parameters;
            }
        }
    }
}
