using System.Collections.Generic;
using System.Text.Json;

namespace VALRELIO.Workflow.Tasks
{
    /// <summary>
    /// A token of a task. Its variables are kept in its F_CONTENT as one string, VariablesString.
    /// </summary>
    public class TaskToken : TaskAttributeObject
    {
        private Dictionary<string, string> _variables = null;

        public TaskToken(bool isNew)
            : base(isNew)
        {
        }

        protected override void DoAddToTask(Task task)
        {
            task.Tokens.Add(this);
        }

        /// <summary>
        /// Kept in F_ACTIVE as "1" or "0". A token that has never been set active is inactive.
        /// </summary>
        public bool Active
        {
            get
            {
                return "1".Equals(GetStringAttribute("F_ACTIVE"));
            }
            set
            {
                SetAttribute("F_ACTIVE", value ? "1" : "0");
            }
        }

        public string Content
        {
            get
            {
                return GetStringAttribute("F_CONTENT");
            }
            set
            {
                SetAttribute("F_CONTENT", value);
            }
        }

        /// <summary>
        /// The token's own variables. A loaded token reads them from its Content on first use.
        /// </summary>
        public Dictionary<string, string> Variables
        {
            get
            {
                if (this._variables == null)
                {
                    string content = this.Content;
                    if (string.IsNullOrEmpty(content)) this._variables = new Dictionary<string, string>();
                    else this._variables = JsonSerializer.Deserialize<Dictionary<string, string>>(content);
                }
                return this._variables;
            }
        }

        /// <summary>
        /// The variables written as one string; empty when there are none.
        /// </summary>
        public string VariablesString
        {
            get
            {
                if (this.Variables.Count == 0) return "";
                return JsonSerializer.Serialize(this.Variables);
            }
        }

        /// <summary>
        /// Variables edited since they were read from Content change the token too.
        /// </summary>
        public override bool Changed
        {
            get
            {
                return base.Changed || (this._variables != null && this.VariablesString != (this.Content ?? ""));
            }
        }
    }
}
