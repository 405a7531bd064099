namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// Base of the rows that belong to one task: tokens, variables, urgers and prophets.
    /// </summary>
    public abstract class TaskAttributeObject : AttributeObject
    {
        private Task _task = null;

        protected TaskAttributeObject(bool isNew)
            : base(isNew)
        {
        }

        /// <summary>
        /// Setting the task adds this object to the task's list and gives it the task's F_TASK_ID
        /// and F_FLOW_ID. These are not recorded as changes, so a loaded object stays unchanged.
        /// </summary>
        public Task Task
        {
            get
            {
                return this._task;
            }
            set
            {
                this._task = value;
                DoAddToTask(value);
                this.Attributes["F_TASK_ID"] = value.ID;
                this.Attributes["F_FLOW_ID"] = value.GetAttributeObject("F_FLOW_ID");
            }
        }

        protected abstract void DoAddToTask(Task task);
    }
}
