/*
 * Carries an account's fields without its navigation properties. Code here is a nullable integer,
 * while Account.Code is an unmapped string.
 */
namespace Zennenex.Accounting.Model.DTO
{
    public class AccountDto
    {
        public int Id { get; set; }
        public int? Code { get; set; }
        public string Name { get; set; }
        public int AccountTypeId { get; set; }
        public int? ParentId { get; set; }
        public string Descriptions { get; set; }
        public int? BranchId { get; set; }
        public int? BranchEntityId { get; set; }
        public bool? IsDefinedOnServer { get; set; }
    }
}
