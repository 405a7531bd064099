/*
 * Base for workflow repository actions that keeps the current task and task ID in the action's
 * Context under "task" and "taskID" and runs subclass work inside a database session. DoExecute
 * first calls the DoBeforeInternalExecute hook, then opens the connection and starts a transaction
 * if _needTrans is set. It then runs DoInternalExecute and commits, or on any exception rolls back
 * and rethrows; the connection is closed in every case.
 */
using System.Runtime;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Runtime.Common.Logging;
using VALRELIO.Runtime.DataService;
using VALRELIO.Workflow.Common.Actions;

namespace VALRELIO.Workflow.TaskRepositoryEngines.Actions
{
    public abstract class TaskRepositoryAction : ActionImpl
    {
        private static readonly IGTPLog logger = VALRELIOLogManager.GetLogger<TaskRepositoryAction>();

        private GSqlDataAccess _dataAccess = null;

        /// <summary>
        /// Subclasses set this before execution to get a transaction; when false, statements run
        /// without BeginTrans, Commit or RollBack.
        /// </summary>
        protected bool _needTrans = false;

        protected abstract void DoInternalExecute();

        protected override void DoBeforeExecute()
        {
            base.DoBeforeExecute();
        }

        public Task Task
        {
            get
            {
                return this.Context.TryGetT<Task>("task", true);
            }
            set
            {
                this.Context.Set("task", value);
            }
        }

        public string TaskID
        {
            get
            {
                return this.Context.TryGetT<string>("taskID", true);
            }
            set
            {
                this.Context.Set("taskID", value);
            }
        }
		
		public GSqlDataAccess DataAccess
		{
			get {
				// Created on first access for the "valrelio_workflow" connection and reused by
				// every later call on this instance.
				if (_dataAccess == null) _dataAccess = GSqlDataAccessFactory.GetDataAccess("valrelio_workflow");
				return _dataAccess;
			}
		}

        protected virtual void DoBeforeInternalExecute()
        {
            //nothing
        }

        protected override void DoExecute()
        {
            // Runs before OpenDatabase, so work done here has no open connection.
            DoBeforeInternalExecute();

            DataAccess.OpenDatabase();
            try
            {
                if (_needTrans) DataAccess.BeginTrans();
                try
                {
                    DoInternalExecute();
                    if (_needTrans) DataAccess.Commit();
                }
                catch
                {
                    if (_needTrans) DataAccess.RollBack();
                    throw;
                }
            }
            finally
            {
                DataAccess.CloseDatabase();
            }
        }
    }
}
