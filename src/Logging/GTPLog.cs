using System;

namespace VALRELIO.Runtime.Common.Logging
{
    /// <summary>
    /// The logger that VALRELIOLogManager gives, named after the class that holds it.
    /// </summary>
    internal class GTPLog : IGTPLog
    {
        private Type _owner;

        public GTPLog(Type owner)
        {
            this._owner = owner;
        }
    }
}
