/*
 * Data contract that pairs a table id with a message text, both serialized as data members.
 */
namespace PPCServerAndroid.BaseClasses
{
    [System.Runtime.Serialization.DataContract]
    public class MessageTable
    {
        [System.Runtime.Serialization.DataMember]
        public int TableId
        {
            get; set;
        }

        [System.Runtime.Serialization.DataMember]
        public string Message
        {
            get; set;
        }
    }

}
