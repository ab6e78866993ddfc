/*
 * Two tree node levels, Account and Plan; by declaration order Account is 0 and Plan is 1.
 */
namespace VALNOTRA.Ajax.Supplier.AjaxComm
{
    public enum TreeNodeLevel
    {
        Account,
        Plan
    }
}
