using System;

namespace PPCServerAndroid.BaseClasses
{
    /// <summary>
    /// One stored picture of the menu (a category's or a ware's), with its content.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class Image
    {
        [System.Runtime.Serialization.DataMember]
        public int Id { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Type { get; set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime Modified { get; set; }

        [System.Runtime.Serialization.DataMember]
        public byte[] Content { get; set; }
    }
}
