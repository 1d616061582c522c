namespace RalviTra.Library.Databases
{
    /// <summary>
    /// The named variables that the game server keeps (Database.GetVariable). GameManager makes one
    /// at the start; the game reads none of them.
    /// </summary>
    public class DatabaseVariable
    {
        public DatabaseVariable(Database database)
        {
        }
    }
}
