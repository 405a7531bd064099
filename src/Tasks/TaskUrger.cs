/*
 * A row owned by one task; assigning its Task adds it to that task's Urgers list.
 */
namespace VALRELIO.Workflow.Tasks
{
    public class TaskUrger : TaskAttributeObject
    {
        public TaskUrger(bool isNew)
            : base(isNew)
        {
        }

        protected override void DoAddToTask(Task task)
        {
            task.Urgers.Add(this);
        }
    }
}
