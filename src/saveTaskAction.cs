/*
 * Turns the changed state of a task and its tokens, variables, urgers and prophets into INSERT and
 * UPDATE statements, then runs them in one transaction. DoBeforeInternalExecute builds the
 * statements before the connection opens and queues them per table in _sqls. DoInternalExecute
 * later executes them, and any statement that affects zero rows raises TASK_CHANGED, which makes
 * the base class roll back. Task columns are split between T_WF_TASK and T_WF_TASK_CONTENT, and
 * T_WF_TASK updates are guarded by F_LOCK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Runtime.DataService;
using VALRELIO.Workflow.Common;
using System.Data;

namespace VALRELIO.Workflow.TaskRepositoryEngines.Actions
{
    public class SaveTaskAction : TaskRepositoryAction
    {
        //table: sqls
        private Dictionary<string, List<SQLItem>> _sqls = new Dictionary<string,List<SQLItem>>();


        /// <summary>
        /// Only these six table keys exist in _sqls; DoAddSQL looks the queue up by table name, so
        /// a statement for any other table throws KeyNotFoundException. Setting _needTrans makes
        /// the base class wrap all queued statements in one transaction.
        /// </summary>
        public SaveTaskAction()
        {
            this._needTrans = true;

            this._sqls.Add("T_WF_TASK", new List<SQLItem>());
            this._sqls.Add("T_WF_TASK_CONTENT", new List<SQLItem>());
            this._sqls.Add("T_WF_TOKEN", new List<SQLItem>());
            this._sqls.Add("T_WF_VARIABLE", new List<SQLItem>());
            this._sqls.Add("T_WF_URGER", new List<SQLItem>());
            this._sqls.Add("T_WF_PROPHET", new List<SQLItem>());
        }

        protected override string DoGetName()
        {
            return "saveTask";
        }

        private DataParameter DoCreateParameter(string field, object value)
        {
            DataParameter param = new DataParameter();
            param.ParameterName = ":" + field;
            // A null or empty string is sent as DBNull, so an empty attribute writes NULL, not an
            // empty string.
            param.Value = value == null ? DBNull.Value : (value is string ? (string.IsNullOrEmpty((string)value) ? DBNull.Value : value) : value);

            // The type is chosen by name: any field containing "TIME" is sent as DateTime, every
            // other field as AnsiString.
            if(field.IndexOf("TIME") >= 0) param.DbType = DbType.DateTime;
            else param.DbType = DbType.AnsiString;
            return param;
        }

        private DataParameter DoCreateWhereParameter(string field, string value)
        {
            DataParameter param = new DataParameter();
            // The W_ prefix keeps WHERE parameters apart from SET parameters of the same field, so
            // the T_WF_TASK update can set :F_LOCK to the new lock while matching :W_F_LOCK
            // against the old one.
            param.ParameterName = ":W_" + field;
            param.Value = value ?? "";
            param.DbType = DbType.AnsiString;
            return param;
        }

        /// <summary>
        /// A new object inserts all its attributes; an existing one updates only ChangedAttributes
        /// and is matched by its current F_ID. With two changed attributes A and B this yields
        /// UPDATE table SET A=:A, B=:B WHERE F_ID=:W_F_ID with three parameters, the last added by
        /// the resize. The object is reset as soon as its statement is built, before anything runs.
        /// </summary>
        private void DoSaveAttributeObject(AttributeObject obj, string tableName, out string sql, out DataParameter[] dataParameters)
        {
            string sqlFields = "";
            string sqlParameters = "";
            string sqlAssignments = "";
            Dictionary<string, object> attributes = obj.IsNew ? obj.Attributes : obj.ChangedAttributes;
            int i = 0;
            DataParameter[] dps = new DataParameter[attributes.Count];
            foreach (KeyValuePair<string, object> pair in attributes)
            {
                if (obj.IsNew)
                {
                    sqlFields = sqlFields + (sqlFields == "" ? "" : ", ") + pair.Key;
                    sqlParameters = sqlParameters + (sqlParameters == "" ? "" : ", ") + ":" + pair.Key;
                }
                else
                {
                    sqlAssignments = sqlAssignments + (sqlAssignments == "" ? "" : ", ") + string.Format("{0}={1}", pair.Key, ":" + pair.Key);
                }
                object value = obj.GetAttributeObject(pair.Key);
                DataParameter dp = DoCreateParameter(pair.Key, value);
                dps[i] = dp;
                i++;
            }

            if (!obj.IsNew)
            {
                Array.Resize(ref dps, dps.Length + 1);
                dps[dps.Length - 1] = DoCreateWhereParameter("F_ID", obj.GetStringAttribute("F_ID"));
            }

            sql = obj.IsNew ? 
                string.Format("INSERT INTO {0}({1}) VALUES({2})", tableName, sqlFields,sqlParameters) : 
                string.Format("UPDATE {0} SET {1} WHERE F_ID=:W_F_ID", tableName, sqlAssignments);
            dataParameters = dps;
            obj.Reset();
        }

        private void DoQueueAttributeObject(AttributeObject obj, string tableName)
        {
            string sql;
            DataParameter[] dps;
            DoSaveAttributeObject(obj, tableName, out sql, out dps);
            SQLItem item = new SQLItem(sql, tableName, dps);
            DoAddSQL(item);
        }

        /// <summary>
        /// For each attribute, walks the items in order and adds the field to every item whose
        /// CommonFields contain it, whose Fields is null, or whose Fields contain it. A common
        /// field goes to each matching item; any other field stops at the first match. With the
        /// task items, F_URL lands only in T_WF_TASK_CONTENT, F_LOCK falls through to T_WF_TASK,
        /// and F_CONTENT goes to both.
        /// </summary>
        private void DoCollectFields(AttributeObject obj, params SaveAttributeObjectItem[] items)
        {
            Dictionary<string, object> attributes = obj.IsNew ? obj.Attributes : obj.ChangedAttributes;
            foreach (KeyValuePair<string, object> pair in attributes)
            {
                int j = 0;
                for(; j < items.Length; j++)
                {
                    SaveAttributeObjectItem item = items[j];
                    if (item.CommonFields.Contains(pair.Key) || item.Fields == null || item.Fields.Contains(pair.Key))
                    {
                        if (obj.IsNew)
                        {
                            item.FieldSQL = item.FieldSQL + (string.IsNullOrEmpty(item.FieldSQL) ? "" : ", ") + pair.Key;
                            item.ParameterSQL = item.ParameterSQL + (string.IsNullOrEmpty(item.ParameterSQL) ? "" : ", ") + ":" + pair.Key;
                        }
                        else
                        {
                            item.SQL = item.SQL + (string.IsNullOrEmpty(item.SQL) ? "" : ", ") + string.Format("{0}={1}", pair.Key, ":" + pair.Key);
                        }
                        object value = obj.GetAttributeObject(pair.Key);
                        int fieldIndex = Array.IndexOf(item.CommonFields, pair.Key);
                        if (fieldIndex >= 0)
                        {
                            if (item.CommonFieldSizes == null) { }
                            else
                            {
                                // A size of 0 means no limit; otherwise a longer string is cut, so
                                // a 100-character F_CONTENT goes whole to T_WF_TASK_CONTENT, which
                                // has no sizes, but only its first 60 characters go to T_WF_TASK.
                                int fieldSize = item.CommonFieldSizes[fieldIndex];
                                if (fieldSize == 0) { }
                                else
                                {
                                    if(value != null)
                                    {
                                        string valueAsString = (string)value;
                                        if (string.IsNullOrEmpty(valueAsString)) { }
                                        else
                                        {
                                            if (valueAsString.Length > fieldSize) value = valueAsString.Substring(0, fieldSize);
                                        }
                                    }
                                }
                            }
                        }
                        DataParameter dp = DoCreateParameter(pair.Key, value);
                        item.Parameters.Add(dp);
                        if (fieldIndex < 0) break;
                    }
                }
            }
        }

        private void DoQueueItems(AttributeObject obj, params SaveAttributeObjectItem[] items)
        {
            for (int i = 0; i < items.Length; i++)
            {
                SaveAttributeObjectItem item = items[i];
                // Items that gathered no field produce no statement.
                if (string.IsNullOrEmpty(item.SQL) && string.IsNullOrEmpty(item.FieldSQL)) continue;
                string itemSQL = "";
                if (obj.IsNew)
                {
                    // An INSERT is built only when the item gathered more than one parameter, so
                    // an item holding only F_ID adds no row.
                    if (item.Parameters.Count > 1) itemSQL = string.Format("INSERT INTO {0}({1}) VALUES({2})", item.Table, item.FieldSQL, item.ParameterSQL);
                }
                else
                {
                    string whereSQL = "";
                    for (int j = 0; j < item.WhereFields.Length; j++)
                    {
                        // WHERE values use the attribute's old value, falling back to the current
                        // one, so the T_WF_TASK update matches the F_LOCK read from the database
                        // rather than the new lock set before queueing.
                        string oldValue = obj.GetOldStringAttribute(item.WhereFields[j], obj.GetStringAttribute(item.WhereFields[j]));
                        if (whereSQL.Equals(""))
                            whereSQL = string.Format("{0}=:W_{0}", item.WhereFields[j]);
                        else
                            whereSQL = string.Format("{0} AND {1}=:W_{1}", whereSQL, item.WhereFields[j]);
                        item.Parameters.Add(DoCreateWhereParameter(item.WhereFields[j], oldValue));
                    }

                    itemSQL = string.Format("UPDATE {0} SET {1} WHERE {2}", item.Table, item.SQL, whereSQL);
                }
                if (string.IsNullOrEmpty(itemSQL)) continue;
                SQLItem sql = new SQLItem(itemSQL, item.Table, item.Parameters.ToArray());
                DoAddSQL(sql);
            }
        }

        private void DoQueueAttributeObject(AttributeObject obj, params SaveAttributeObjectItem[] items)
        {
            DoCollectFields(obj, items);
            DoQueueItems(obj, items);
            obj.Reset();
        }

        private void DoSaveTaskAttributes(Task task)
        {
            // With no changed attributes the lock is not renewed and no task row is written;
            // DoSaveTask still saves tokens and the other children.
            if (task.ChangedAttributes.Count == 0) return;
            if (!task.IsNew)
            {
                // Setting the lock to a fresh sequence number makes F_LOCK a changed field. The
                // UPDATE writes the new lock value, and its WHERE matches the old one. If another
                // writer has changed the lock first, zero rows update and the save throws
                // TASK_CHANGED.
                task.Lock = GSqlDataAccess.GetNextSequence("VALRELIO.Workflow.Tasks.T_WF_TASK").ToString();
            }
            else
            {
                // A new task takes its first lock value from the same sequence, which later saves
                // then match as the old lock.
                task.Lock = GSqlDataAccess.GetNextSequence("VALRELIO.Workflow.Tasks.T_WF_TASK").ToString();
            }

            // The content item must come first: its Fields list claims those columns, and the
            // T_WF_TASK item, whose Fields stays null, takes every remaining attribute.
            SaveAttributeObjectItem taskContentItem = new SaveAttributeObjectItem();
            taskContentItem.Table = "T_WF_TASK_CONTENT";
            taskContentItem.Fields = new string[] { "F_URL", "F_URL_CONTENT", "F_URL_TEMPLATE", "F_URL_TCONTENT", "F_CONTENT", "F_REMARK", "F_TRIGGER" };
            taskContentItem.CommonFields = new string[] { "F_ID", "F_FLOW_ID", "F_CONTENT", "F_REMARK" };
            taskContentItem.WhereFields = new string[] { "F_ID" };

            SaveAttributeObjectItem taskItem = new SaveAttributeObjectItem();
            taskItem.Table = "T_WF_TASK";
            taskItem.CommonFields = new string[] { "F_ID", "F_FLOW_ID", "F_CONTENT", "F_REMARK"};
            taskItem.CommonFieldSizes = new int[] { 0, 0, 60, 60 };
            taskItem.WhereFields = new string[] { "F_ID", "F_LOCK" };
            DoQueueAttributeObject(task, taskContentItem, taskItem);
        }

        protected void DoSaveTask(Task task)
        {
            // Temp tasks are only reset; neither the task nor its tokens, variables, urgers or
            // prophets are written.
            if (task.Temp)
            {
                task.Reset();
                return;
            }
            DoSaveTaskAttributes(task);
            for (int i = 0; i < task.Tokens.Count; i++)
            {
                //save
                TaskToken token = task.Tokens[i];
                if (token.IsNew) //is new
                {
                    // A new token that is not active is never inserted.
                    if (!token.Active) continue;
                }
                if (token.Changed)
                {
                    // The token's VariablesString is copied into Content before the token row is
                    // built.
                    token.Content = token.VariablesString;
                    DoQueueAttributeObject(token, "T_WF_TOKEN");
                }
            }
            for (int i = 0; i < task.Variables.Count; i++)
            {
                //save
                if (task.Variables[i].Changed) DoQueueAttributeObject(task.Variables[i], "T_WF_VARIABLE");
            }
            for (int i = 0; i < task.Urgers.Count; i++)
            {
                //save
                if (task.Urgers[i].Changed) DoQueueAttributeObject(task.Urgers[i], "T_WF_URGER");
            }
            for (int i = 0; i < task.Prophets.Count; i++)
            {
                if (task.Prophets[i].Changed) DoQueueAttributeObject(task.Prophets[i], "T_WF_PROPHET");
            }
        }

        private void DoAddSQL(SQLItem item)
        {
            List<SQLItem> items = this._sqls[item.Table];
            items.Add(item);
        }

        private void DoExecuteSQL(Dictionary<string, List<SQLItem>> sqls)
        {
            // Tables run in the order the dictionary enumerates them, and statements within a
            // table in queue order.
            foreach (KeyValuePair<string, List<SQLItem>> pair in sqls)
            {
                List<SQLItem> items = pair.Value;
                for (int i = 0; i < items.Count; i++)
                {
                    SQLItem sql = items[i];
                    // Zero affected rows, including an UPDATE whose lock no longer matches, throws
                    // TASK_CHANGED; the base class then rolls back everything executed so far.
                    if (DataAccess.ExecuteNonQuery(sql.SQL, sql.Parameters) == 0) throw new VALRELIOTaskRepositoryEngineException("000002$TASK_CHANGED", "");
                }
            }
        }

        protected override void DoInternalExecute()
        {
            DoExecuteSQL(this._sqls);
        }

        protected override void DoBeforeInternalExecute()
        {
            // Runs before the connection opens and only when the task reports changes; otherwise
            // nothing is queued and DoInternalExecute executes no statements.
            if(Task.Changed) DoSaveTask(Task);
        }
    }
}
