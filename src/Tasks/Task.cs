using System.Collections.Generic;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// A workflow task: its row in T_WF_TASK and T_WF_TASK_CONTENT, its tokens, variables, urgers
    /// and prophets, and its links to the parent, previous and next tasks of its flow.
    /// </summary>
    public class Task : AttributeObject
    {
        private bool _temp = false;
        private Task _parent = null;
        private List<Task> _prevTasks = new List<Task>();
        private List<Task> _nextTasks = new List<Task>();
        private List<TaskToken> _tokens = new List<TaskToken>();
        private List<TaskVariable> _variables = new List<TaskVariable>();
        private List<TaskUrger> _urgers = new List<TaskUrger>();
        private List<TaskProphet> _prophets = new List<TaskProphet>();

        public Task(bool isNew)
            : base(isNew)
        {
        }

        public string ID
        {
            get
            {
                return GetStringAttribute("F_ID");
            }
        }

        public string ParentID
        {
            get
            {
                return GetStringAttribute("F_PARENT_ID");
            }
        }

        public string PrevID
        {
            get
            {
                return GetStringAttribute("F_PREV_ID");
            }
        }

        public string NextID
        {
            get
            {
                return GetStringAttribute("F_NEXT_ID");
            }
        }

        public string Lock
        {
            get
            {
                return GetStringAttribute("F_LOCK");
            }
            set
            {
                SetAttribute("F_LOCK", value);
            }
        }

        /// <summary>
        /// A temporary task lives in memory only and is never written.
        /// </summary>
        public bool Temp
        {
            get
            {
                return this._temp;
            }
            set
            {
                this._temp = value;
            }
        }

        public List<TaskToken> Tokens
        {
            get
            {
                return this._tokens;
            }
        }

        public List<TaskVariable> Variables
        {
            get
            {
                return this._variables;
            }
        }

        public List<TaskUrger> Urgers
        {
            get
            {
                return this._urgers;
            }
        }

        public List<TaskProphet> Prophets
        {
            get
            {
                return this._prophets;
            }
        }

        public Task Parent
        {
            get
            {
                return this._parent;
            }
        }

        public List<Task> PrevTasks
        {
            get
            {
                return this._prevTasks;
            }
        }

        public List<Task> NextTasks
        {
            get
            {
                return this._nextTasks;
            }
        }

        /// <summary>
        /// The link methods join the objects only; the ID attributes stay as they are.
        /// </summary>
        public void SetParentOnly(Task parent)
        {
            this._parent = parent;
        }

        public void AddPrevTaskOnly(Task task)
        {
            this._prevTasks.Add(task);
        }

        public void AddNextTaskOnly(Task task)
        {
            this._nextTasks.Add(task);
        }

        /// <summary>
        /// A task whose own row is unchanged still counts as changed when any of its tokens,
        /// variables, urgers or prophets has changed.
        /// </summary>
        public override bool Changed
        {
            get
            {
                if (base.Changed) return true;
                for (int i = 0; i < this._tokens.Count; i++) if (this._tokens[i].Changed) return true;
                for (int i = 0; i < this._variables.Count; i++) if (this._variables[i].Changed) return true;
                for (int i = 0; i < this._urgers.Count; i++) if (this._urgers[i].Changed) return true;
                for (int i = 0; i < this._prophets.Count; i++) if (this._prophets[i].Changed) return true;
                return false;
            }
        }

        /// <summary>
        /// Adds every changed task reachable from this one through its parent, previous and next
        /// links to tasks, each once.
        /// </summary>
        public void GetAllChangedTasks(List<Task> tasks)
        {
            List<Task> visited = new List<Task>();
            DoVisit(this, visited);
            for (int i = 0; i < visited.Count; i++)
            {
                if (visited[i].Changed) tasks.Add(visited[i]);
            }
        }

        private static void DoVisit(Task task, List<Task> visited)
        {
            if (task == null || visited.Contains(task)) return;
            visited.Add(task);
            DoVisit(task._parent, visited);
            for (int i = 0; i < task._prevTasks.Count; i++) DoVisit(task._prevTasks[i], visited);
            for (int i = 0; i < task._nextTasks.Count; i++) DoVisit(task._nextTasks[i], visited);
        }
    }
}
