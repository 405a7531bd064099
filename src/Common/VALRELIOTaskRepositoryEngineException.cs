using System;

namespace VALRELIO.Workflow.Common
{
    /// <summary>
    /// Thrown by the task repository actions. Code is the code they throw, such as
    /// "000001$NOT_FOUND_TASK" or "000002$TASK_CHANGED", and the message adds the argument to it.
    /// </summary>
    public class VALRELIOTaskRepositoryEngineException : Exception
    {
        private string _code;

        public VALRELIOTaskRepositoryEngineException(string code, string argument)
            : base(string.Format("{0} {1}", code, argument))
        {
            this._code = code;
        }

        public string Code
        {
            get
            {
                return this._code;
            }
        }
    }
}
