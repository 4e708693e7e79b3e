/*
 * Maps the FINANCIAL_YEAR table to a named period with required start and end dates. It has flags
 * for whether the period is ended or active, and holds the AccountingBills recorded in it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;

namespace Zennenex.Accounting.Model
{
    [Table("FINANCIAL_YEAR")]
    public class FinancialYear
    {
        /// <summary>
        /// Starts AccountingBills empty so callers can add bills to a new year without a null
        /// check.
        /// </summary>
        public FinancialYear()
        {
            AccountingBills = new HashSet<AccountingBill>();
        }

        [Key]
        [Column("FINANCIAL_YEAR_ID")]
        public int Id { get; set; }

        [Column("FINANCIAL_YEAR_NAME_VC")]
        [StringLength(50)]
        [Required]
        public string Name { get; set; }

        [Column("FINANCIAL_YEAR_STARTDATE_DT")]
        public DateTime StartDate { get; set; }

        [Column("FINANCIAL_YEAR_ENDDATE_DT")]
        public DateTime EndDate { get; set; }

        [StringLength(80)]
        [Column("FINANCIAL_YEAR_DESCRIPTION_VC")]
        public string Descriptions { get; set; }

        /// <summary>
        /// The column name is spelled YAER, and the mapping uses it exactly as written.
        /// </summary>
        [Column("FINANCIAL_YAER_IS_ENDED")]
        public bool IsEnded { get; set; }

        [Column("FINANCIAL_YEAR_IS_ACTIVE")]
        public bool IsActive { get; set; }

        public virtual ICollection<AccountingBill> AccountingBills { get; set; }
    }
}
