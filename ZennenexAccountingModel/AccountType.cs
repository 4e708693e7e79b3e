/*
 * Maps the ACCOUNT_TYPE table to a type that classifies accounts. It has flags for child accounts,
 * multiple levels, profit and loss, and links back to the Accounts of that type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;

namespace Zennenex.Accounting.Model
{
    [Table("ACCOUNT_TYPE")]
    public class AccountType
    {
        public AccountType()
        {
            Accounts = new HashSet<Account>();
        }

        [Column("ACCOUNT_TYPE_ID")]
        [Key]
        public int Id { get; set; }

        [Column("ACCOUNT_TYPE_NAME_VC")]
        [StringLength(30)]
        [Required]
        public string Name { get; set; }

        [Column("HAS_CHILDREN_BL")]
        public bool HasChildren { get; set; }

        [Column("IS_MULTILEVEL_BL")]
        public bool IsMultiLevel { get; set; }

        /// <summary>
        /// IsLoss and IsProfit are nullable, so a type can leave either unset instead of false.
        /// </summary>
        [Column("IS_LOSS_BL")]
        public bool? IsLoss { get; set; }

        [Column("IS_PROFIT_BL")]
        public bool? IsProfit { get; set; }

        public virtual ICollection<Account> Accounts { get; set; }
    }
}
