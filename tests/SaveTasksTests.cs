/*
 * Checks SaveTasksAction, which either saves a given list of tasks or, when given one task, saves
 * the changed tasks linked to it. The saved list is read back from the action's context under the
 * key "tasks". The tests cover identity of the returned list, order and duplicates when tasks are
 * reached by several links, and rollback of the whole list when one task is stale.
 */
using System.Collections.Generic;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.TaskRepositoryEngines.Actions;
using Xunit;

namespace VALRELIO.Workflow.TaskRepositoryEngines.Tests
{
    public class SaveTasksTests
    {
        /// <summary>
        /// Either argument may be null: the tests pass a list with no task, or a task with no list.
        /// </summary>
        private static List<Task> SaveTasks(Task task, List<Task> tasks)
        {
            SaveTasksAction action = new SaveTasksAction();
            action.Task = task;
            action.Tasks = tasks;
            action.Execute();
            return action.Context.TryGetT<List<Task>>("tasks", true);
        }

        private static string Remark(Task task)
        {
            return (string)TestData.Field("SELECT F_REMARK FROM T_WF_TASK WHERE F_ID=:F_KEY", task.ID);
        }

        [Fact]
        public void ListedTasksAreSaved()
        {
            string flowID = TestData.NewID();
            List<Task> tasks = new List<Task>(new Task[] { TestData.NewTask(flowID + "-1", flowID), TestData.NewTask(flowID + "-2", flowID) });

            List<Task> saved = SaveTasks(null, tasks);

            // When a list is given, the same list instance comes back.
            Assert.Same(tasks, saved);
            Assert.Equal("first", Remark(tasks[0]));
            Assert.Equal("first", Remark(tasks[1]));
        }

        [Fact]
        public void ChangedTasksReachableFromTaskAreSavedEachOnce()
        {
            string flowID = TestData.NewID();
            Task first = TestData.NewTask(flowID + "-1", flowID);
            Task second = TestData.NewTask(flowID + "-2", flowID);
            Task third = TestData.NewTask(flowID + "-3", flowID);
            // The links are set one side at a time. Second's parent and previous task is first,
            // its next task is third, and third's previous task is second.
            second.SetParentOnly(first);
            second.AddPrevTaskOnly(first);
            second.AddNextTaskOnly(third);
            third.AddPrevTaskOnly(second);
            // This first save writes all three tasks with remark "first". After it, only first and
            // third are changed.
            SaveTasks(second, null);
            first.SetAttribute("F_REMARK", "changed");
            third.SetAttribute("F_REMARK", "changed");

            List<Task> saved = SaveTasks(second, null);

            // Only the changed tasks come back, in this order. First is reachable both as parent
            // and as previous task, yet it appears and is saved just once.
            Assert.Equal(new Task[] { first, third }, saved.ToArray());
            Assert.Equal("changed", Remark(first));
            Assert.Equal("first", Remark(second));
            Assert.Equal("changed", Remark(third));
        }

        [Fact]
        public void StaleTaskRollsBackTheWholeList()
        {
            string flowID = TestData.NewID();
            TestData.Save(TestData.NewTask(flowID + "-1", flowID));
            TestData.Save(TestData.NewTask(flowID + "-2", flowID));
            Task first = TestData.Load(flowID + "-1");
            Task second = TestData.Load(flowID + "-2");
            Task other = TestData.Load(flowID + "-2");
            other.SetAttribute("F_REMARK", "by other");
            TestData.Save(other);
            first.SetAttribute("F_REMARK", "lost");
            second.SetAttribute("F_REMARK", "lost");

            // Second is stale because other saved it after second was loaded.
            VALRELIOTaskRepositoryEngineException e = Assert.Throws<VALRELIOTaskRepositoryEngineException>(delegate { SaveTasks(null, new List<Task>(new Task[] { first, second })); });

            Assert.Equal("000002$TASK_CHANGED", e.Code);
            // First was saved before the failure, yet it still shows "first", so the whole list
            // was rolled back.
            Assert.Equal("first", Remark(first));
            Assert.Equal("by other", Remark(second));
        }
    }
}
