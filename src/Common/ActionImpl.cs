namespace VALRELIO.Workflow.Common.Actions
{
    /// <summary>
    /// Base of all actions. A caller sets the action's input, calls Execute and reads what the
    /// action leaves from its Context.
    /// </summary>
    public abstract class ActionImpl
    {
        private ActionContext _context = new ActionContext();

        public ActionContext Context
        {
            get
            {
                return this._context;
            }
        }

        protected abstract string DoGetName();

        protected virtual void DoBeforeExecute()
        {
            //nothing
        }

        protected abstract void DoExecute();

        public void Execute()
        {
            DoBeforeExecute();
            DoExecute();
        }
    }
}
