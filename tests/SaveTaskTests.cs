/*
 * Checks that SaveTaskAction writes a task and its children to the database, skips temporary
 * tasks, updates only what changed on a loaded task, and rejects a stale copy. Each test builds
 * tasks with fresh IDs through TestData, so tests can share the database. Each test saves through
 * the action, then reads the tables back with direct SQL. The lock column is the thread through
 * the update and stale-copy tests: it changes on every task-row write, and a copy holding an old
 * lock is refused.
 */
using System;
using System.Data;
using VALRELIO.Workflow.Common;
using VALRELIO.Workflow.Tasks;
using Xunit;

namespace VALRELIO.Workflow.TaskRepositoryEngines.Tests
{
    public class SaveTaskTests
    {
        /// <summary>
        /// 60 'x' characters plus a 15-character suffix make 75 characters. The task table is
        /// expected to keep only the first 60, and the content table the whole 75.
        /// </summary>
        private static readonly string LongText = new string('x', 60) + "-whole-fifteen!";

        [Fact]
        public void NewTaskIsSplitOverTaskAndContentWithItsChildren()
        {
            string id = TestData.NewID();
            DateTime created = new DateTime(2026, 12, 13, 10, 30, 0);
            Task task = TestData.NewTask(id, TestData.NewID());
            task.SetAttribute("F_CONTENT", LongText);
            task.SetAttribute("F_REMARK", LongText);
            task.SetAttribute("F_URL", "form.html");
            task.SetAttribute("F_TRIGGER", "onSubmit");
            // An empty string is expected to be stored as NULL.
            task.SetAttribute("F_KIND", "");
            task.SetAttribute("F_CREATE_TIME", created);
            TestData.AddToken(task, "approver", "alice");
            // Marked inactive, so this token is expected not to be written: only the "alice" token
            // shows up below.
            TestData.AddToken(task, "skipped", "yes").Active = false;
            TestData.AddChild(new TaskVariable(true), task, "F_VALUE", "250");
            TestData.AddChild(new TaskUrger(true), task, "F_CONTENT", "urge");
            TestData.AddChild(new TaskProphet(true), task, "F_CONTENT", "foresee");

            TestData.Save(task);

            DataRow row = TestData.Select("SELECT * FROM T_WF_TASK WHERE F_ID=:F_KEY", id).Rows[0];
            Assert.Equal(LongText.Substring(0, 60), row["F_CONTENT"]);
            Assert.Equal(LongText.Substring(0, 60), row["F_REMARK"]);
            Assert.Equal(DBNull.Value, row["F_KIND"]);
            Assert.Equal(created, row["F_CREATE_TIME"]);
            // The lock comes back as a string and must parse to a positive number once the task is
            // first saved.
            Assert.True(long.Parse((string)row["F_LOCK"]) > 0);
            row = TestData.Select("SELECT * FROM T_WF_TASK_CONTENT WHERE F_ID=:F_KEY", id).Rows[0];
            Assert.Equal(LongText, row["F_CONTENT"]);
            Assert.Equal(LongText, row["F_REMARK"]);
            Assert.Equal("form.html", row["F_URL"]);
            Assert.Equal("onSubmit", row["F_TRIGGER"]);
            DataTable tokens = TestData.Select("SELECT * FROM T_WF_TOKEN WHERE F_TASK_ID=:F_KEY", id);
            Assert.Equal(1, tokens.Rows.Count);
            Assert.Contains("alice", (string)tokens.Rows[0]["F_CONTENT"]);
            // Each child kind is expected in its own table, with one row per child.
            foreach (string table in new string[] { "T_WF_VARIABLE", "T_WF_URGER", "T_WF_PROPHET" })
            {
                Assert.Equal(1, TestData.Select("SELECT * FROM " + table + " WHERE F_TASK_ID=:F_KEY", id).Rows.Count);
            }
        }

        [Fact]
        public void TempTaskWritesNothing()
        {
            string id = TestData.NewID();
            Task task = TestData.NewTask(id, TestData.NewID());
            // A temporary task must leave no row, and saving it must still clear its Changed flag.
            task.Temp = true;

            TestData.Save(task);

            Assert.Equal(0, TestData.Select("SELECT * FROM T_WF_TASK WHERE F_ID=:F_KEY", id).Rows.Count);
            Assert.False(task.Changed);
        }

        [Fact]
        public void LoadedTaskIsUpdatedInItsChangedColumnsOnly()
        {
            string id = TestData.NewID();
            Task task = TestData.NewTask(id, TestData.NewID());
            TestData.AddToken(task, "approver", "alice").Variables["step"] = "1";
            TestData.Save(task);
            Task loaded = TestData.Load(id);
            // Kept so the test can show that the update replaced the lock.
            string loadedLock = loaded.Lock;
            // Another writer sets F_KIND; the update must leave it alone.
            TestData.Select("UPDATE T_WF_TASK SET F_KIND=F_ID WHERE F_ID=:F_KEY RETURNING F_KIND", id);

            loaded.SetAttribute("F_REMARK", "second");
            loaded.Tokens[0].Variables["step"] = "2";
            TestData.Save(loaded);

            DataRow row = TestData.Select("SELECT * FROM T_WF_TASK WHERE F_ID=:F_KEY", id).Rows[0];
            Assert.Equal("second", row["F_REMARK"]);
            // F_KIND still holds the other writer's value, so the update did not rewrite unchanged
            // columns.
            Assert.Equal(id, row["F_KIND"]);
            // The lock changed in the database, and the new value was also copied back to the
            // in-memory task.
            Assert.NotEqual(loadedLock, row["F_LOCK"]);
            Assert.Equal(loaded.Lock, row["F_LOCK"]);
            Assert.Equal("second", TestData.Field("SELECT F_REMARK FROM T_WF_TASK_CONTENT WHERE F_ID=:F_KEY", id));
            // A fresh load shows the token's variables were merged: "approver" kept from the first
            // save, "step" updated to "2".
            TaskToken token = TestData.Load(id).Tokens[0];
            Assert.Equal("alice", token.Variables["approver"]);
            Assert.Equal("2", token.Variables["step"]);

            // A task whose children alone changed: the token is inserted, the task row untouched.
            TestData.AddToken(loaded, "approver", "bob");
            TestData.Save(loaded);

            Assert.Equal(2, TestData.Select("SELECT * FROM T_WF_TOKEN WHERE F_TASK_ID=:F_KEY", id).Rows.Count);
            // The lock is unchanged, because only a child was saved and the task row was not
            // written.
            Assert.Equal(loaded.Lock, TestData.Field("SELECT F_LOCK FROM T_WF_TASK WHERE F_ID=:F_KEY", id));
        }

        /// <summary>
        /// Both copies start with the same lock. Once the first copy is saved, the second copy's
        /// lock is out of date.
        /// </summary>
        [Fact]
        public void StaleCopyThrowsTaskChangedAndKeepsTheOtherSave()
        {
            string id = TestData.NewID();
            TestData.Save(TestData.NewTask(id, TestData.NewID()));
            Task first = TestData.Load(id);
            Task second = TestData.Load(id);
            first.SetAttribute("F_REMARK", "by first");
            TestData.Save(first);

            second.SetAttribute("F_REMARK", "by second");
            TestData.AddToken(second, "approver", "bob");
            VALRELIOTaskRepositoryEngineException e = Assert.Throws<VALRELIOTaskRepositoryEngineException>(delegate { TestData.Save(second); });

            // The whole save of the stale copy is undone: its remark is not written, and neither
            // is the token added with it.
            Assert.Equal("000002$TASK_CHANGED", e.Code);
            Assert.Equal("by first", TestData.Field("SELECT F_REMARK FROM T_WF_TASK_CONTENT WHERE F_ID=:F_KEY", id));
            Assert.Equal(0, TestData.Select("SELECT * FROM T_WF_TOKEN WHERE F_TASK_ID=:F_KEY", id).Rows.Count);

            // Copies loaded after an update are caught the same way.
            first = TestData.Load(id);
            // Both copies here were loaded after earlier updates, so the check relies on the
            // current lock and not on the first one.
            second = TestData.Load(id);
            first.SetAttribute("F_REMARK", "by first again");
            TestData.Save(first);
            second.SetAttribute("F_REMARK", "by second");
            Assert.Throws<VALRELIOTaskRepositoryEngineException>(delegate { TestData.Save(second); });
        }
    }
}
