/*
 * Checks that FullInfoAccount equality looks only at Id: accounts with the same Id but different
 * names are equal, and different Ids are not.
 */
using Zennenex.Accounting.Model;
using Xunit;

namespace BackEnd.Tests
{
    public class AccountingModelTests
    {
        [Fact]
        public void FullInfoAccountsAreEqualByIdAlone()
        {
            Assert.True(new FullInfoAccount { Id = 3, Name = "Cash" }.Equals(new FullInfoAccount { Id = 3, Name = "Bank" }));
            Assert.False(new FullInfoAccount { Id = 3 }.Equals(new FullInfoAccount { Id = 4 }));
        }
    }
}
