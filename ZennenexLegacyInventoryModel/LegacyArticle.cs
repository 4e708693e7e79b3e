/*
 * Holds an article's account identifier and price as two plain read-write properties with no
 * validation.
 */
using System.Security;

namespace Zennenex.LegacyInventory.Model
{
    public class LegacyArticle
    {
        #region Fields

        int accountId;
        /// <summary>
        /// A 64-bit integer, so only whole amounts are stored.
        /// </summary>
        long price;

        #endregion

        #region Properties

        public int AccountId
        {
            get { return accountId; }
            set { accountId = value; }
        }

        public long Price
        {
            get { return price; }
            set { price = value; }
        }

        #endregion
    }
}
