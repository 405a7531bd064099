/*
 * Loads every task of the flow that contains TaskID, reusing LoadTaskAction's loading with a
 * different key and query set. SQLKey first looks up the task's flow ID, and SQL returns queries
 * filtered by F_FLOW_ID. DataSetToTask thus receives the whole flow and picks the TaskID task as
 * root.
 */
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Common;
using System.Data;
using VALRELIO.Runtime.DataService;

namespace VALRELIO.Workflow.TaskRepositoryEngines.Actions
{
    public class LoadTasksAction : LoadTaskAction
    {
        protected override string DoGetName()
        {
            return "loadTasks";
        }

        /// <summary>
        /// Reads F_FLOW_ID, F_TYPE and F_KIND by column position into a three-element array; a NULL
        /// column becomes an empty string through DBNull.ToString. A missing task throws here,
        /// unlike LoadTaskAction, which sets Task to null.
        /// </summary>
        private string[] DoGetFlowID()
        {
            string sql = "SELECT F_FLOW_ID, F_TYPE, F_KIND FROM T_WF_TASK WHERE F_ID=:F_KEY";
            DataSet tasks = DataAccess.SelectDataSet(sql, new DataParameter[] { DoCreateKeyParameter(TaskID) });
            if (tasks.Tables[0].Rows.Count == 0)
            {
                throw new VALRELIOTaskRepositoryEngineException("000001$NOT_FOUND_TASK", TaskID);
            }
            string[] ids = new string[] { "", "", "" };
            DataRow row = tasks.Tables[0].Rows[0];
            DataColumn column = tasks.Tables[0].Columns[0];
            ids[0] = row[column.ColumnName].ToString();

            column = tasks.Tables[0].Columns[1];
            ids[1] = row[column.ColumnName].ToString();

            column = tasks.Tables[0].Columns[2];
            ids[2] = row[column.ColumnName].ToString();

            return ids;
        }

        protected override string SQLKey()
        {
            // Called from DoInternalExecute, so this extra query uses the connection the base
            // class already opened.
            string[] ids = DoGetFlowID();
            string flowID = ids[0];
            return flowID;
        }

        protected override string[] SQL()
        {
            string sqlTask = "SELECT * FROM T_WF_TASK WHERE F_FLOW_ID=:F_KEY";
            string sqlTaskContent = "SELECT * FROM T_WF_TASK_CONTENT WHERE F_FLOW_ID=:F_KEY";
            string sqlToken = "SELECT * FROM T_WF_TOKEN WHERE F_FLOW_ID=:F_KEY";
            string sqlVariable = "SELECT * FROM T_WF_VARIABLE WHERE F_FLOW_ID=:F_KEY";
            string sqlUrger = "SELECT * FROM T_WF_URGER WHERE F_FLOW_ID=:F_KEY";
            string sqlProphet = "SELECT * FROM T_WF_PROPHET WHERE F_FLOW_ID=:F_KEY";

            string[] sqls = new string[] { sqlTask, sqlTaskContent, sqlToken, sqlVariable, sqlUrger, sqlProphet };
            return sqls;
        }
    }
}
