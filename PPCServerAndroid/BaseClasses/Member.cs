namespace PPCServerAndroid.BaseClasses
{
    /// <summary>
    /// A customer as the waiter's device lists it when searching members.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class Member
    {
        [System.Runtime.Serialization.DataMember]
        public int Id { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Mobile { get; set; }
    }
}
