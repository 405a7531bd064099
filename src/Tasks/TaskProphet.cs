/*
 * A row owned by one task; assigning its Task adds it to that task's Prophets list.
 */
namespace VALRELIO.Workflow.Tasks
{
    public class TaskProphet : TaskAttributeObject
    {
        public TaskProphet(bool isNew)
            : base(isNew)
        {
        }

        protected override void DoAddToTask(Task task)
        {
            task.Prophets.Add(this);
        }
    }
}
