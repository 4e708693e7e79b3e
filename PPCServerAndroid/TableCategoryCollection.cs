/*
 * Root of the table listing response. Starts with an empty category list that GetTableInfo fills,
 * possibly filtered to one category.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class TableCategoryCollection
    {
        [DataMember]
        public List<TableCategory> TableCategories { get; set; }

        public TableCategoryCollection()
        {
            this.TableCategories = new List<TableCategory>();
        }
    }
}
