/*
 * Selects which helper implementation DBHelper.GetDBHelper constructs.
 */
namespace IxveVex
{
    public enum DatabaseType
    {
        SqlServer,
        SQLite        
    }
}
