/*
 * Runs tasks through the database with xUnit. One fact saves a task with content and one child of
 * each kind, then loads it back. One saves a three-task flow and loads it from its middle task,
 * and one loads an unknown ID. Besides the values, the facts check that freshly loaded objects
 * report no changes.
 */
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;
using VALRELIO.Workflow.TaskRepositoryEngines.Actions;
using Xunit;

namespace VALRELIO.Workflow.TaskRepositoryEngines.Tests
{
    public class LoadTaskTests
    {
        [Fact]
        public void LoadTaskGivesTaskWithContentAndChildren()
        {
            string id = TestData.NewID();
            string content = new string('c', 70);
            Task task = TestData.NewTask(id, TestData.NewID());
            task.SetAttribute("F_CONTENT", content);
            task.SetAttribute("F_URL", "form.html");
            TestData.AddToken(task, "approver", "alice");
            TestData.AddChild(new TaskVariable(true), task, "F_VALUE", "250");
            TestData.AddChild(new TaskUrger(true), task, "F_CONTENT", "urge");
            TestData.AddChild(new TaskProphet(true), task, "F_CONTENT", "foresee");
            TestData.Save(task);

            Task loaded = TestData.Load(id);

            Assert.Equal(content, loaded.GetStringAttribute("F_CONTENT"));
            Assert.Equal("form.html", loaded.GetStringAttribute("F_URL"));
            Assert.Equal("alice", loaded.Tokens[0].Variables["approver"]);
            Assert.Equal("250", loaded.Variables[0].GetStringAttribute("F_VALUE"));
            Assert.Equal("urge", loaded.Urgers[0].GetStringAttribute("F_CONTENT"));
            Assert.Equal("foresee", loaded.Prophets[0].GetStringAttribute("F_CONTENT"));
            // TaskToken.Changed compares the variables read on the line above, serialized again,
            // with the stored Content. So this also checks that the token's content survives the
            // round trip unchanged.
            Assert.False(loaded.Changed);
            // An unknown ID is expected to load as null here, while LoadTasksAction throws for one
            // in the last fact.
            Assert.Null(TestData.Load(TestData.NewID()));
        }

        [Fact]
        public void LoadTasksGivesTheWholeFlowLinkedWithTaskIDAsRoot()
        {
            string flowID = TestData.NewID();
            Task first = TestData.NewTask(flowID + "-1", flowID);
            Task second = TestData.NewTask(flowID + "-2", flowID);
            Task third = TestData.NewTask(flowID + "-3", flowID);
            second.SetAttribute("F_PARENT_ID", first.ID);
            // The first task is both parent and previous task, so the loaded flow can be checked
            // to share one object for it.
            second.SetAttribute("F_PREV_ID", first.ID);
            second.SetAttribute("F_NEXT_ID", third.ID);
            TestData.AddToken(third, "approver", "carol");
            TestData.Save(first);
            TestData.Save(second);
            TestData.Save(third);

            LoadTasksAction action = new LoadTasksAction();
            action.TaskID = second.ID;
            action.Execute();

            Task root = action.Task;
            Assert.Equal(second.ID, root.ID);
            Assert.Equal(first.ID, root.Parent.ID);
            Assert.Same(root.Parent, root.PrevTasks[0]);
            Assert.Equal("carol", root.NextTasks[0].Tokens[0].Variables["approver"]);
            // This covers all three loaded tasks with their children, including the third task's
            // token, whose variables were read on the line above.
            Assert.False(root.Changed || root.Parent.Changed || root.NextTasks[0].Changed);
        }

        [Fact]
        public void LoadTasksOfUnknownIDThrowsNotFound()
        {
            LoadTasksAction action = new LoadTasksAction();
            action.TaskID = TestData.NewID();

            // The code is compared rather than the message, because the message appends the
            // argument.
            VALRELIOTaskRepositoryEngineException e = Assert.Throws<VALRELIOTaskRepositoryEngineException>(delegate { action.Execute(); });

            Assert.Equal("000001$NOT_FOUND_TASK", e.Code);
        }
    }
}
