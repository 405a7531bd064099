/*
 * Saves a three-task flow under a fresh flow ID, with a token and a variable on the middle task,
 * through SaveTasksAction. It then reads the middle task back alone with LoadTaskAction, and with
 * its neighbours with LoadTasksAction. Last it loads two copies of that task, saves an edit
 * through the first with SaveTaskAction, tries to save the older second copy, and prints the
 * exception code if that save throws.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.TaskRepositoryEngines.Actions;

namespace VALRELIO.Workflow.TaskRepositoryEngines.Example
{
    /// <summary>
    /// Saves a flow of three tasks, loads one task and the flow, edits and saves one task, and
    /// shows the conflict of a second writer. Run start-db.sh first.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// New tasks get isNew true, so they count as changed. Every value except F_CREATE_TIME is
        /// kept as a string, because SetAttribute leaves only names containing TIME unconverted.
        /// </summary>
        private static Task NewTask(string id, string flowID, string content)
        {
            Task task = new Task(true);
            task.SetAttribute("F_ID", id);
            task.SetAttribute("F_FLOW_ID", flowID);
            task.SetAttribute("F_CONTENT", content);
            task.SetAttribute("F_CREATE_TIME", DateTime.Now);
            return task;
        }

        private static Task LoadTask(string id)
        {
            LoadTaskAction load = new LoadTaskAction();
            load.TaskID = id;
            load.Execute();
            return load.Task;
        }

        public static void Main(string[] args)
        {
            // The "N" format gives 32 hex digits with no hyphens. Every ID below is built from it,
            // e.g. flowID + "-2" for the review task, so each run writes new rows.
            string flowID = Guid.NewGuid().ToString("N");
            Task draft = NewTask(flowID + "-1", flowID, "Write the request");
            Task review = NewTask(flowID + "-2", flowID, "Review the request");
            Task approve = NewTask(flowID + "-3", flowID, "Approve the request");
            // The ID attributes and the object links are set separately because the Only methods
            // leave the IDs alone. The links make draft and approve reachable from review through
            // Task.GetAllChangedTasks.
            review.SetAttribute("F_PREV_ID", draft.ID);
            review.SetAttribute("F_NEXT_ID", approve.ID);
            review.AddPrevTaskOnly(draft);
            review.AddNextTaskOnly(approve);

            TaskToken token = new TaskToken(true);
            token.SetAttribute("F_ID", flowID + "-token");
            token.Active = true;
            token.Variables["reviewer"] = "alice";
            // Assigning Task adds the token to review.Tokens and copies review's F_ID into
            // F_TASK_ID at this moment, so review's ID must already be set.
            token.Task = review;
            TaskVariable variable = new TaskVariable(true);
            variable.SetAttribute("F_ID", flowID + "-amount");
            variable.SetAttribute("F_NAME", "amount");
            variable.SetAttribute("F_VALUE", "250");
            variable.Task = review;

            SaveTasksAction saveFlow = new SaveTasksAction();
            saveFlow.Task = review;
            saveFlow.Execute();
            List<Task> saved = saveFlow.Context.TryGetT<List<Task>>("tasks", true);
            Console.WriteLine("saveTasks saved {0} tasks of flow {1}", saved.Count, flowID);

            Task loaded = LoadTask(review.ID);
            Console.WriteLine("loadTask {0}: '{1}', lock {2}, reviewer {3}, {4} variable(s)", loaded.ID, loaded.GetStringAttribute("F_CONTENT"),
                loaded.Lock, loaded.Tokens[0].Variables["reviewer"], loaded.Variables.Count);

            LoadTasksAction loadFlow = new LoadTasksAction();
            loadFlow.TaskID = review.ID;
            loadFlow.Execute();
            Task root = loadFlow.Task;
            Console.WriteLine("loadTasks {0}: after '{1}', before '{2}'", root.ID, root.PrevTasks[0].GetStringAttribute("F_CONTENT"),
                root.NextTasks[0].GetStringAttribute("F_CONTENT"));

            // Two separate loads of the same row give two objects, each holding the lock value
            // read at that time.
            Task first = LoadTask(review.ID);
            Task second = LoadTask(review.ID);
            first.SetAttribute("F_REMARK", "approved by alice");
            SaveTaskAction saveFirst = new SaveTaskAction();
            saveFirst.Task = first;
            saveFirst.Execute();
            Console.WriteLine("saveTask: remark '{0}', lock {1} -> {2}", LoadTask(review.ID).GetStringAttribute("F_REMARK"),
                second.Lock, LoadTask(review.ID).Lock);

            // The second copy still holds the lock it read before the first save, so this save
            // works from an older copy of the row.
            second.SetAttribute("F_REMARK", "rejected by bob");
            SaveTaskAction saveSecond = new SaveTaskAction();
            saveSecond.Task = second;
            try
            {
                saveSecond.Execute();
            }
            catch (VALRELIOTaskRepositoryEngineException e)
            {
                // Code holds the bare code, without the argument that the message appends.
                Console.WriteLine("saveTask of a stale copy: {0}; remark stays '{1}'", e.Code, LoadTask(review.ID).GetStringAttribute("F_REMARK"));
            }
        }
    }
}
