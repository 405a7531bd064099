using System;
using System.IO;
using System.Text.Json;

namespace VALRELIO.Runtime.DataService
{
    /// <summary>
    /// Gives the data access of a named database. The connections are read from dataservice.json,
    /// which ships with this library into the folder of every program that references it.
    /// </summary>
    public static class GSqlDataAccessFactory
    {
        private static string DoReadSetting(string section, string name)
        {
            string path = Path.Combine(AppContext.BaseDirectory, "dataservice.json");
            using (JsonDocument settings = JsonDocument.Parse(File.ReadAllText(path)))
            {
                JsonElement element = settings.RootElement.GetProperty(section);
                if (name != null) element = element.GetProperty(name);
                return element.GetString();
            }
        }

        public static GSqlDataAccess GetDataAccess(string name)
        {
            return new GSqlDataAccess(DoReadSetting("Databases", name));
        }

        /// <summary>
        /// The database that holds the sequences of GSqlDataAccess.GetNextSequence.
        /// </summary>
        internal static GSqlDataAccess GetSequenceDataAccess()
        {
            return GetDataAccess(DoReadSetting("SequenceDatabase", null));
        }
    }
}
