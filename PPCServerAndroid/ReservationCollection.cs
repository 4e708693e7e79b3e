/*
 * Serializable wrapper for the reservations sent to the client. The list starts empty so
 * GetReservations can add each mapped reservation row.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace PPCServerAndroid
{
    [DataContract]
    public class ReservationCollection
    {
        [DataMember]
        public List<PPCServerAndroid.BaseClasses.Reservation> Reservations { get; set; }

        public ReservationCollection()
        {
            this.Reservations = new List<PPCServerAndroid.BaseClasses.Reservation>();
        }

    }
}
