namespace RalviTra.Library.Databases
{
    /// <summary>
    /// The named variables that the game server keeps, read through Database.GetVariable.
    /// </summary>
    public class DatabaseVariable
    {
        private readonly Database _database;

        public DatabaseVariable(Database database)
        {
            _database = database;
        }
    }
}
