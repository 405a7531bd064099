/*
 * A row owned by one task; assigning its Task adds it to that task's Variables list.
 */
namespace VALRELIO.Workflow.Tasks
{
    public class TaskVariable : TaskAttributeObject
    {
        public TaskVariable(bool isNew)
            : base(isNew)
        {
        }

        protected override void DoAddToTask(Task task)
        {
            task.Variables.Add(this);
        }
    }
}
