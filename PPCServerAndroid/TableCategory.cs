/*
 * Groups tables under one output kind. GetTableInfo creates a category only when the kind has
 * tables, then fills this list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class TableCategory
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public List<Table> Tables { get; set; }

        public TableCategory()
        {
            this.Tables = new List<Table>();
        }
    }
}
