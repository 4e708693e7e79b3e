using System.Collections.Generic;

namespace PPCServerWCFService
{
    /// <summary>
    /// The table categories a waiter serves; their customers' messages go to that waiter.
    /// </summary>
    public class TableCategoriesForWaiter
    {
        public int UserId { get; }
        public List<int> TableCategoriesId { get; }

        public TableCategoriesForWaiter(int userId, List<int> tableCategoriesId)
        {
            UserId = userId;
            TableCategoriesId = tableCategoriesId;
        }
    }
}
