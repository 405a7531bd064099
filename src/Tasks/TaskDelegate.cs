namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// A callback on one task, which LoadTaskAction.DataSetToTask takes.
    /// </summary>
    public delegate void TaskDelegate(Task task);
}
