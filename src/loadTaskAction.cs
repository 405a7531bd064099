/*
 * Reads a task and its related rows from the workflow tables and rebuilds them as in-memory
 * objects. DoInternalExecute runs the six queries from SQL() with the key from SQLKey().
 * DataSetToTask then turns task rows into Task objects, merges content rows into them, attaches
 * tokens, variables, prophets and urgers, and links parents and neighbours. The task whose ID
 * equals TaskID becomes the root stored in Task. Subclasses change what is loaded by overriding
 * SQL() and SQLKey().
 */
using System;
using System.Collections;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Common;
using System.Data;
using VALRELIO.Runtime.DataService;

namespace VALRELIO.Workflow.TaskRepositoryEngines.Actions
{
    public class LoadTaskAction : TaskRepositoryAction
    {
        protected override string DoGetName()
        {
            return "loadTask";
        }

        /// <summary>
        /// Copies each non-null column of the first table into obj.Attributes under the column
        /// name; null columns are skipped, so an attribute already on obj keeps its value. isEmpty
        /// is taken once before the loop, so a fresh object gets its values by Add, while an object
        /// that already has attributes, such as a task receiving its content row, is updated
        /// through the indexer.
        /// </summary>
        private void DataRowToAttributeObject(AttributeObject obj, DataSet set, DataRow row)
        {
            bool isEmpty = obj.Attributes.Count == 0;
            for(int i = 0; i < set.Tables[0].Columns.Count; i++)
            {
                DataColumn column = set.Tables[0].Columns[i];
                if (row.IsNull(column.ColumnName))
                {
                    continue;
                }
                if (obj.Attributes.ContainsKey(column.ColumnName))
                {
                    obj.Attributes[column.ColumnName] = row[column.ColumnName];
                }
                else
                {
                    if (isEmpty)
                    {
                        obj.Attributes.Add(column.ColumnName, row[column.ColumnName]);
                    }
                    else
                    {
                        obj.Attributes[column.ColumnName] = row[column.ColumnName];
                    }
                }
            }
            obj.Reset();
        }

        /// <summary>
        /// Each row converter builds its object with the false constructor flag, fills it from the
        /// row and sets its Task; the callers in DataSetToTask do not keep the returned object, so
        /// the Task assignment is the only link made here.
        /// </summary>
        private TaskToken DoDataRowToToken(DataSet dataset, DataRow row, Task task)
        {
            TaskToken token = new TaskToken(false);
            DataRowToAttributeObject(token, dataset, row);
            token.Task = task;
            return token;
        }

        private TaskVariable DoDataRowToVariable(DataSet dataset, DataRow row, Task task)
        {
            TaskVariable variable = new TaskVariable(false);
            DataRowToAttributeObject(variable, dataset, row);
            variable.Task = task;
            return variable;
        }

        private TaskUrger DoDataRowToUrger(DataSet dataset, DataRow row, Task task)
        {
            TaskUrger urger = new TaskUrger(false);
            DataRowToAttributeObject(urger, dataset, row);
            urger.Task = task;
            return urger;
        }

        private TaskProphet DoDataRowToProphet(DataSet dataset, DataRow row, Task task)
        {
            TaskProphet prophet = new TaskProphet(false);
            DataRowToAttributeObject(prophet, dataset, row);
            prophet.Task = task;
            return prophet;
        }

        private Task DoDataRowToTask(DataSet dataset, DataRow row)
        {
            Task task = new Task(false);
            DataRowToAttributeObject(task, dataset, row);
            return task;
        }

        /// <summary>
        /// Links tasks only to others in the same table. A task whose ParentID equals its own ID
        /// gets no parent, and a previous or next link is made only when that ID is among the
        /// loaded tasks.
        /// </summary>
        private void ConnectTasks(Hashtable tasks)
        {
            foreach (DictionaryEntry entry in tasks)
            {
                Task task = (Task)entry.Value;
                if (!string.IsNullOrEmpty(task.ParentID) && (task.ParentID != task.ID)) task.SetParentOnly((Task)tasks[task.ParentID]);
                if (!string.IsNullOrEmpty(task.PrevID) && tasks[task.PrevID] != null) task.AddPrevTaskOnly((Task)tasks[task.PrevID]);
                if (!string.IsNullOrEmpty(task.NextID) && tasks[task.NextID] != null) task.AddNextTaskOnly((Task)tasks[task.NextID]);
            }
        }

        protected Task DataSetToTask(DataSet tasks, DataSet contents, DataSet tokens, DataSet variables, DataSet prophets, DataSet urgers, TaskDelegate taskDelegate)
        {
            Hashtable taskTable = new Hashtable();
            Task root = null;
            foreach (DataRow row in tasks.Tables[0].Rows)
            {
                Task task = DoDataRowToTask(tasks, row);
                taskTable.Add(task.ID, task);
                // When a whole flow is loaded, every task is built, but only the one matching
                // TaskID becomes the root.
                if (task.ID.Equals(TaskID)) root = task;
            }
            if (root == null)
            {
                // Reached when task rows exist but none has TaskID; an empty result never gets
                // here, because DoInternalExecute sets Task to null instead.
                throw new VALRELIOTaskRepositoryEngineException("000001$NOT_FOUND_TASK", TaskID);
            }

            foreach (DataRow row in contents.Tables[0].Rows)
            {
                // Content rows share the task's F_ID and are merged onto the same Task object,
                // adding their columns to its attributes.
                string taskID = row["F_ID"].ToString();
                Task task = (Task)taskTable[taskID];
                DataRowToAttributeObject(task, contents, row);
            }

            foreach (DataRow row in tokens.Tables[0].Rows)
            {
                string taskID = row["F_TASK_ID"].ToString();
                Task task = (Task)taskTable[taskID];
                DoDataRowToToken(tokens, row, task);
            }

            foreach (DataRow row in variables.Tables[0].Rows)
            {
                string taskID = row["F_TASK_ID"].ToString();
                Task task = (Task)taskTable[taskID];
                DoDataRowToVariable(variables, row, task);
            }

            foreach (DataRow row in prophets.Tables[0].Rows)
            {
                string taskID = row["F_TASK_ID"].ToString();
                Task task = (Task)taskTable[taskID];
                DoDataRowToProphet(prophets, row, task);
            }

            foreach (DataRow row in urgers.Tables[0].Rows)
            {
                string taskID = row["F_TASK_ID"].ToString();
                Task task = (Task)taskTable[taskID];
                DoDataRowToUrger(urgers, row, task);
            }

            ConnectTasks(taskTable);

            return root;
        }

        protected DataParameter DoCreateKeyParameter(string key)
        {
            DataParameter param = new DataParameter();
            // Every query names its single parameter :F_KEY; a null key is sent as an empty
            // string.
            param.ParameterName = ":F_KEY";
            param.Value = key ?? "";
            param.DbType = DbType.AnsiString;
            return param;
        }

        protected virtual string SQLKey()
        {
            return TaskID;
        }

        /// <summary>
        /// DoInternalExecute reads these by index in the order task, content, token, variable,
        /// urger, prophet, so an override must return six statements in the same order.
        /// </summary>
        protected virtual string[] SQL()
        {
            string sqlTask = "SELECT * FROM T_WF_TASK WHERE F_ID=:F_KEY";
            string sqlTaskContent = "SELECT * FROM T_WF_TASK_CONTENT WHERE F_ID=:F_KEY";
            string sqlToken = "SELECT * FROM T_WF_TOKEN WHERE F_TASK_ID=:F_KEY";
            string sqlVariable = "SELECT * FROM T_WF_VARIABLE WHERE F_TASK_ID=:F_KEY";
            string sqlUrger = "SELECT * FROM T_WF_URGER WHERE F_TASK_ID=:F_KEY";
            string sqlProphet = "SELECT * FROM T_WF_PROPHET WHERE F_TASK_ID=:F_KEY";

            string[] sqls = new string[] {sqlTask, sqlTaskContent, sqlToken, sqlVariable, sqlUrger, sqlProphet};
            return sqls;
        }

        protected override void DoInternalExecute()
        {
            string[] sqls = this.SQL();
            string key = this.SQLKey();
            DataSet tasks = DataAccess.SelectDataSet(sqls[0], new DataParameter[] { DoCreateKeyParameter(key) });
            DataSet contents = DataAccess.SelectDataSet(sqls[1], new DataParameter[] { DoCreateKeyParameter(key) });
            DataSet tokens = DataAccess.SelectDataSet(sqls[2], new DataParameter[] { DoCreateKeyParameter(key) });
            DataSet variables = DataAccess.SelectDataSet(sqls[3], new DataParameter[] { DoCreateKeyParameter(key) });
            DataSet urgers = DataAccess.SelectDataSet(sqls[4], new DataParameter[] { DoCreateKeyParameter(key) });
            // sqls[4] holds urgers and sqls[5] prophets, while DataSetToTask takes prophets before
            // urgers, so the arguments below are passed crosswise to match.
            DataSet prophets = DataAccess.SelectDataSet(sqls[5], new DataParameter[] { DoCreateKeyParameter(key) });

            // No task rows sets Task to null rather than throwing.
            if (tasks.Tables[0].Rows.Count == 0) Task = null;
            else Task = this.DataSetToTask(tasks, contents, tokens, variables, prophets, urgers, null);
        }
    }
}
