/*
 * Maps the ACCOUNT table to an account. Accounts form a tree through ParentId, ParentAccount and
 * ChildAccounts. Each account has one AccountType and holds the Articles posted against it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Zennenex.Accounting.Model.DTO;

namespace Zennenex.Accounting.Model
{
    [Table("ACCOUNT")]
    public class Account
    {
        /// <summary>
        /// Starts both collections empty rather than null, so callers can add children or articles
        /// to a new account without a null check.
        /// </summary>
        public Account()
        {
            ChildAccounts = new HashSet<Account>();
            Articles = new HashSet<Article>();
        }

        [Column("ACCOUNT_ID")]
        [Key]
        public int Id { get; set; }

        [Column("ACCOUNT_NUMBER_IN")]
        public int? Number { get; set; }

        [Column("ACCOUNT_NAME_VC")]
        [StringLength(30)]
        public string Name { get; set; }

        [Column("ACCOUNT_TYPE_ID")]
        public int AccountTypeId { get; set; }

        [Column("PARENT_ACCOUNT_ID")]
        public int? ParentId { get; set; }

        [StringLength(80)]
        [Column("ACCOUNT_DESCRIPTION_VC")]
        public string Descriptions { get; set; }

        /// <summary>
        /// Code is kept only in memory and is not a table column. The stored account number is
        /// Number.
        /// </summary>
        [NotMapped]
        public string Code { get; set; }

		/// <summary>
		/// BranchId, BranchEntityId and IsDefinedOnServer have no Column attribute, so their column
		/// names follow the property names.
		/// </summary>
		public int? BranchId { get; set; }

        public int? BranchEntityId { get; set; }

		public bool? IsDefinedOnServer { get; set; }

		public virtual ICollection<Account> ChildAccounts { get; set; }

        public virtual Account ParentAccount { get; set; }

        public virtual AccountType AccountType { get; set; }

        public virtual ICollection<Article> Articles { get; set; }
    }
}
