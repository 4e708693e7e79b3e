/*
 * Maps the ACCOUNTING_BILL table to a bill that sits in one FinancialYear and groups the Articles
 * that make up its rows. The save fields record whether, when and by which user the bill was
 * saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Zennenex.Accounting.Model
{
    [Table("ACCOUNTING_BILL")]
    public class AccountingBill
    {
        /// <summary>
        /// Starts Articles as an empty set so rows can be added to a new bill at once.
        /// </summary>
        public AccountingBill()
        {
            Articles = new HashSet<Article>();
        }

        [Key]
        [Column("ACCOUNTING_BILL_ID")]
        public int Id { get; set; }

        [Column("FINANCIAL_YEAR_ID")]
        public int FinancialYearId { get; set; }

        [Column("ACCOUNTING_BILL_SERIAL_NUMBER_IN")]
        public int SerialNumber { get; set; }

        [Column("ACCOUNTING_BILL_TIMEDATE_DT")]
        public DateTime? Date { get; set; }

        [Column("ACCOUNTING_BILL_OWNER_ID")]
        public int? OwnerUserId { get; set; }

        /// <summary>
        /// IsSaved is always true or false, while the saver id, save date, owner id and bill date
        /// are all nullable.
        /// </summary>
        [Column("ACCOUNTING_BILL_IS_SAVED_BL")]
        public bool IsSaved { get; set; }

        [Column("ACCOUNTING_BILL_SAVER_ID")]
        public int? SaverUserId { get; set; }

        [Column("ACCOUNTING_BILL_SAVE_TIMEDATE_DT")]
        public DateTime? SaveDate { get; set; }

        [Column("ACCOUNTING_BILL_DESCRIPTION_VC")]
        [StringLength(80)]
        public string Descriptions { get; set; }



        public virtual FinancialYear FinancialYear { get; set; }

        public virtual ICollection<Article> Articles { get; set; }
    }
}
