namespace Zennenex.POS.NewBusiness.PermissionBusiness
{
    /// <summary>
    /// PERMISSION_ID of each permission; the handheld ones sit beside 950, the handheld login
    /// permission that GetUsers filters on.
    /// </summary>
    public enum PermissionConstant
    {
        CanReduceFactureContainer = 301,
        CanIncrementAndDecreaseFactureContainer = 302,
        CanChangeFactureTable = 303,
        PPCCan_PayoffFacture = 951,
        PPCCan_CreateReservation = 952,
        PPCCan_PrintFacture = 953,
        PPCCan_PrintKitchenFacture = 954,
        PPCCan_PrintAndPayoffFacture = 955,
        PPCCan_EditFactureCreatedByOtherUsers = 956
    }
}
