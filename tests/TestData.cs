/*
 * Gives the tests the same entry points a caller uses. Tasks are saved and loaded only through
 * SaveTaskAction and LoadTaskAction. Tokens and children are tied to a task by setting their Task
 * property. Select and Field bypass the actions and query the "valrelio_workflow" database
 * directly, so the tests can check what was actually written.
 */
using System;
using System.Data;
using VALRELIO.Runtime.DataService;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.TaskRepositoryEngines.Actions;

namespace VALRELIO.Workflow.TaskRepositoryEngines.Tests
{
    /// <summary>
    /// Builds tasks with IDs of their own and runs the actions as a caller does. Needs the
    /// database that start-db.sh starts.
    /// </summary>
    public static class TestData
    {
        public static string NewID()
        {
            // The "N" format gives 32 hex digits with no hyphens, so callers can append suffixes
            // such as "-1" to build related IDs.
            return Guid.NewGuid().ToString("N");
        }

        public static Task NewTask(string id, string flowID)
        {
            Task task = new Task(true);
            task.SetAttribute("F_ID", id);
            task.SetAttribute("F_FLOW_ID", flowID);
            // The tests compare against "first" to tell whether a row was rewritten.
            task.SetAttribute("F_REMARK", "first");
            return task;
        }

        public static TaskToken AddToken(Task task, string name, string value)
        {
            TaskToken token = new TaskToken(true);
            token.SetAttribute("F_ID", NewID());
            token.Active = true;
            token.Variables[name] = value;
            // Setting Task is what attaches the token; the tests never add it to the task's token
            // list themselves.
            token.Task = task;
            return token;
        }

        public static void AddChild(TaskAttributeObject child, Task task, string column, string value)
        {
            child.SetAttribute("F_ID", NewID());
            child.SetAttribute(column, value);
            child.Task = task;
        }

        public static Task Load(string id)
        {
            LoadTaskAction action = new LoadTaskAction();
            action.TaskID = id;
            action.Execute();
            return action.Task;
        }

        public static void Save(Task task)
        {
            SaveTaskAction action = new SaveTaskAction();
            action.Task = task;
            action.Execute();
        }

        /// <summary>
        /// Runs a query whose one parameter is :F_KEY, straight on the database.
        /// </summary>
        public static DataTable Select(string sql, string key)
        {
            DataParameter param = new DataParameter();
            param.ParameterName = ":F_KEY";
            param.Value = key;
            GSqlDataAccess dataAccess = GSqlDataAccessFactory.GetDataAccess("valrelio_workflow");
            // The connection is closed in finally, so it is released even when the query throws.
            // Select also runs UPDATE ... RETURNING statements.
            dataAccess.OpenDatabase();
            try
            {
                return dataAccess.SelectDataSet(sql, new DataParameter[] { param }).Tables[0];
            }
            finally
            {
                dataAccess.CloseDatabase();
            }
        }

        public static object Field(string sql, string key)
        {
            // Returns the first column of the first row; the query must return at least one row,
            // or indexing Rows[0] throws.
            return Select(sql, key).Rows[0][0];
        }
    }
}
