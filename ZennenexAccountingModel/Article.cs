/*
 * Maps the ARTICLE table to one row of an AccountingBill, which posts an amount against one
 * Account. RowNumber orders the row within its bill.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System;

namespace Zennenex.Accounting.Model
{
    [Table("ARTICLE")]
    public class Article
    {
        [Column("ARTICLE_ID")]
        [Key]
        public int Id { get; set; }

        [Column("ACCOUNTING_BILL_ID")]
        public int AccountingBillId { get; set; }

        [Column("ACCOUNT_ID")]
        public int AccountId { get; set; }

        /// <summary>
        /// ArticleTypeId and ForeignId are optional ids with no navigation property in this class.
        /// </summary>
        [Column("ARTICLE_TYPE")]
        public int? ArticleTypeId { get; set; }

        [Column("FOREIGN_ID")]
        public int? ForeignId { get; set; }

        [Column("ARTICLE_ROW_NUMBER_IN")]
        public int RowNumber { get; set; }

        /// <summary>
        /// Price is a nullable 64-bit integer, so amounts are whole numbers and may be absent.
        /// </summary>
        [Column("ARTICLE_PRICE_IN")]
        public Int64? Price { get; set; }

        [Column("ARTICLE_DESCRIPTION_VC")]
        [StringLength(2000)]
        public string Descriptions { get; set; }

        public virtual Account Account { get; set; }

        public virtual AccountingBill AccountingBill { get; set; }
    }
}
