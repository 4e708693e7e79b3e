/*
 * Logged-in user returned by Login. FullName is an empty string when the database value is null.
 */
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class User
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string UserName { get; set; }
        [DataMember]
        public string FullName { get; set; }

        public User()
        {
        }

    }
}
