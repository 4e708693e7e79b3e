/*
 * Checks whether a user holds a permission, given by PERMISSION_ID.
 */
namespace Zennenex.POS.NewBusiness.PermissionBusiness
{
    public interface IPermissionService
    {
        bool HasThisPermission(int userId, int permissionId);
    }
}
