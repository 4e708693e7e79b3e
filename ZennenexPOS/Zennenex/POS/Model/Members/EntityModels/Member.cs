/*
 * Maps a member onto the MEMBER columns through attributes; MemberService reads and writes the
 * same columns in its own SQL.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zennenex.POS.Model.Members.EntityModels
{
    [Table("MEMBER")]
    public class Member
    {
        [Key]
        [Column("MEMBER_ID")]
        public int Id { get; set; }

        [Column("MEMBER_NAME_VC")]
        public string Name { get; set; }

        [Column("MEMBER_TELL_VC")]
        public string Tell { get; set; }

        [Column("MEMBER_MOBILE_VC")]
        public string Mobile { get; set; }

        [Column("MEMBER_KIND_ID")]
        public int MemberKindId { get; set; }

        [Column("MEMBER_ACTIVE_BL")]
        public bool IsActive { get; set; }

        /// <summary>
        /// Starts as an empty list, so MemberService.Edit replaces the stored phones unless a
        /// caller sets it to null; an empty list clears them.
        /// </summary>
        public List<MemberPhone> MemberPhones { get; set; } = new List<MemberPhone>();
    }
}
