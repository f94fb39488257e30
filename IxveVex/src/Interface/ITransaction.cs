/*
 * Transaction control contract: begin first, then end with commit or rollback.
 */
namespace IxveVex.Interface
{
    public interface ITransaction
    {
        void TransactionBegin();
        void TransactionRollBack();
        void TransactionCommit();
    }
}
