/*
 * Labels a statement as insert, delete, update or select.
 */
namespace IxveVex
{
    public enum ExecuteType
    {
        Insert,
        Delete,
        Update,
        Select
    }
}
