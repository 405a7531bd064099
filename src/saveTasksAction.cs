/*
 * Saves several tasks in one transaction using SaveTaskAction's statement building. When Tasks is
 * set, each listed task is saved; otherwise GetAllChangedTasks collects tasks starting from Task.
 * The saved list is stored in Context under "tasks".
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.Common;

namespace VALRELIO.Workflow.TaskRepositoryEngines.Actions
{
    public class SaveTasksAction : SaveTaskAction
    {
        protected override string DoGetName()
        {
            return "saveTasks";
        }

        private List<Task> DoSaveByTask(Task task)
        {
            List<Task> tasks = new List<Task>();
            task.GetAllChangedTasks(tasks);
            for (int i = 0; i < tasks.Count; i++) DoSaveTask(tasks[i]);
            return tasks;
        }

        private List<Task> DoSaveByTasks(List<Task> tasks)
        {
            for (int i = 0; i < tasks.Count; i++) DoSaveTask(tasks[i]);
            return tasks;
        }

        /// <summary>
        /// Replaces the base hook, so its Task.Changed check does not apply here; DoSaveTask still
        /// skips Temp tasks, and tasks without changed attributes write no task row.
        /// </summary>
        protected override void DoBeforeInternalExecute()
        {
            List<Task> tasks;
            if (_tasks == null) tasks = DoSaveByTask(Task); else tasks = DoSaveByTasks(this.Tasks);
            Context.Set("tasks", tasks);
        }
        

        private List<Task> _tasks = null;
        public List<Task> Tasks
        {
            set
            {
                _tasks = value;
            }
            get
            {
                return _tasks;
            }
        }
    }
}
