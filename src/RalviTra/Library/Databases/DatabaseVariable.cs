using System.Collections.Generic;

namespace RalviTra.Library.Databases
{
    /// <summary>
    /// Reads named variables that the game server keeps (Database.GetVariable) and remembers each
    /// value once read, so later reads of the same name answer at once.
    /// </summary>
    public class DatabaseVariable
    {
        private readonly Database _database;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public DatabaseVariable(Database database)
        {
            _database = database;
        }

        /// <summary>
        /// Calls back with the variable's value; returns false when the request could not be sent.
        /// </summary>
        public bool Read(string variableName, DatabaseWithResponse callback, params object[] values)
        {
            object value;
            if (_values.TryGetValue(variableName, out value))
            {
                callback(true, value, values);
                return true;
            }

            return _database.GetVariable(variableName, (success, response, vals) =>
            {
                if (success)
                {
                    _values[variableName] = response;
                }

                callback(success, response, vals);
            }, values);
        }
    }
}
