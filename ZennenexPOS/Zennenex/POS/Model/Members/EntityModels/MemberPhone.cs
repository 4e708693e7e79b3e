/*
 * Maps one phone of a member onto MEMBER_PHONE; MemberService.InsertPhones fills Id and MemberId
 * after the insert, and ReadPhones reads a NULL type as 0.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zennenex.POS.Model.Members.EntityModels
{
    [Table("MEMBER_PHONE")]
    public class MemberPhone
    {
        [Key]
        [Column("MEMBER_PHONE_ID")]
        public int Id { get; set; }

        [Column("MEMBER_ID")]
        public int MemberId { get; set; }

        [Column("MEMBER_PHONE_VC")]
        public string Phone { get; set; }

        /// <summary>
        /// 1 for a mobile number.
        /// </summary>
        [Column("MEMBER_PHONE_TYPE_IN")]
        public int PhoneType { get; set; }
    }
}
