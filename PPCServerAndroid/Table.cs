/*
 * Data contract for one table as listed by GetTableInfo. Status is copied unchanged from the table
 * row's status column.
 */
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class Table
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public int Status { get; set; }

        public Table()
        {
        }
    }
}
