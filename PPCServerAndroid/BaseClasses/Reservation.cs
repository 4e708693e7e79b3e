/*
 * Reservation record sent by data contract. SetDateTime is the only member that computes a value:
 * it turns a DateTime into Persian-calendar text, while the id, name and guest number are set
 * directly.
 */
using System;

namespace PPCServerAndroid.BaseClasses
{
    [System.Runtime.Serialization.DataContract]
    public class Reservation
    {
        public Reservation()
        {
        }
        [System.Runtime.Serialization.DataMember]
        public int Id { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ReserverName { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string ReserveDateTimePersian { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string GuestNumber { get; set; }

        /// <summary>
        /// Year, month and day come from PersianCalendar, and hour, minute and second are read
        /// straight from the DateTime. The resulting text overwrites any earlier
        /// ReserveDateTimePersian.
        /// </summary>
        public void SetDateTime(DateTime reserveDateTime)
        {
            System.Globalization.PersianCalendar persianCalendar = new System.Globalization.PersianCalendar();
            int year = 0; int month = 0; int day = 0;
            int hour = reserveDateTime.Hour;
            int minute = reserveDateTime.Minute;
            int second = reserveDateTime.Second;
            string pattern = "YYYY/MM/DD  hh:mm:ss";
            year = persianCalendar.GetYear(reserveDateTime);
            month = persianCalendar.GetMonth(reserveDateTime);
            day = persianCalendar.GetDayOfMonth(reserveDateTime);
            // Tokens are replaced longest first, so YYYY is used before YY and each two-letter
            // field before its one-letter form. "0#" pads to two digits and "0###" to four, so
            // hour 9, minute 5 and second 0 become 09:05:00, placed after the date and two spaces.
            ReserveDateTimePersian = pattern.Replace("YYYY", year.ToString("0###"))
                                            .Replace("YY", (year % 100).ToString("0#"))
                                        .Replace("MM", month.ToString("0#"))
                                        .Replace("M", month.ToString("##"))
                                        .Replace("DD", day.ToString("0#"))
                                        .Replace("D", day.ToString("##"))
                                        .Replace("hh", hour.ToString("0#"))
                                        .Replace("h", hour.ToString("##"))
                                        .Replace("mm", minute.ToString("0#"))
                                        .Replace("m", minute.ToString("##"))
                                    .Replace("ss", second.ToString("0#"))
                                    .Replace("s", second.ToString(""));
        }
    }
}
