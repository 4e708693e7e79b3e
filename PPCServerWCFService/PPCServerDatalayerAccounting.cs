/*
 * Reads and writes order data (factures, their lines and line descriptions), the waiter menu,
 * members, reservations and bank POS terminals directly against SQL Server with ADO.NET, returning
 * typed datasets or running commands. The read methods each build a new SqlConnection from the
 * shared connection string and let SqlDataAdapter.Fill open and close it. AddFacture and
 * EditFacture both first refresh the static menuDataset through GetMenu, merge identical incoming
 * lines, group them by ware category in a SortedDictionary, and insert them in key order inside a
 * transaction with consecutive row numbers. After the main write they call kitchen-monitor and,
 * when enabled, ware-inventory stored procedures whose errors are only logged. Line quantities are
 * negated when written to FACTURE_CONTAINER and negated again when GetFactureByID reads them back.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using System.Linq;
using PPCServerWCFService.BaseClasses;


namespace PPCServerWCFService
{
    /// <summary>
    /// Static holder for all data-access calls; it has no instance state, and the only shared state
    /// is the menuDataset field below.
    /// </summary>
    public static class PPCServerDatalayerAccounting
    {

        /// <summary>
        /// Replaced by a fresh GetMenu result at the start of every AddFacture and EditFacture
        /// call, and read there to map each incoming ware to its category when grouping lines.
        /// </summary>
        private static PPCServerWCFService.BaseClasses.DatasetMenu menuDataset = null;

        /// <summary>
        /// Returns only terminals whose Bank_POS_Status is 1, loaded into the BANK_POS table of a
        /// new dataset.
        /// </summary>
        public static PPCServerWCFService.BaseClasses.DataSetBankPos GetBankPOS()
        {
            string BankPosQuery = @"select BANK_POS_ID , BANK_POS_NAME_VC 
                                        from BANK_POS
                                        where Bank_POS_Status = 1";

            PPCServerWCFService.BaseClasses.DataSetBankPos dataRes = new BaseClasses.DataSetBankPos();
            System.Data.SqlClient.SqlConnection SqlCon = new System.Data.SqlClient.SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);

            System.Data.SqlClient.SqlDataAdapter dataAdapter = new System.Data.SqlClient.SqlDataAdapter();
            dataAdapter.SelectCommand = new System.Data.SqlClient.SqlCommand(BankPosQuery, SqlCon);
            // Fill opens the closed connection itself and closes it again afterwards, so no
            // explicit Open or Close is needed here.
            dataAdapter.Fill(dataRes.BANK_POS);

            return dataRes;
        }

        #region Table Information

        /// <summary>
        /// Loads every output kind and every active output (flag 1 or NULL) into one dataset,
        /// adding a computed busy flag per output.
        /// </summary>
        public static PPCServerWCFService.BaseClasses.DatasetTable GetTableInfo()
        {
            string kindQuery = @"
                SELECT
	                FACTURE_OUTPUT_KIND_ID,
	                ISNULL(FACTURE_OUTPUT_KIND_NAME_VC, '')FACTURE_OUTPUT_KIND_NAME_VC
                FROM
	                FACTURE_OUTPUT_KIND";

            // FACTURE_OUTPUT_STATUS_IN is 1 when at least one facture on that output has
            // FACTURE_LAST_PRINT_NO_IN = 0, else 0; for example an output with two factures, one
            // of them at last print 0, yields 1. EditFacture resets that column to 0, so an edited
            // facture marks its output as 1 here.
            string outputQuery = @"
                SELECT
	                fo.FACTURE_OUTPUT_ID,
	                fo.FACTURE_OUTPUT_KIND_ID,
	                ISNULL(fo.FACTURE_OUTPUT_NAME_VC, '') FACTURE_OUTPUT_NAME_VC,
	                ISNULL(fo.FACTURE_OUTPUT_DESCRIPTION_VC, '') FACTURE_OUTPUT_DESCRIPTION_VC,
	                fo.FACTURE_OUTPUT_ACTIVE_BL,
	                CASE 
	                    WHEN ISNULL((SELECT COUNT(*) FROM FACTURE f WHERE F.FACTURE_OUTPUT_ID = fo.FACTURE_OUTPUT_ID AND f.FACTURE_LAST_PRINT_NO_IN = 0), 0) > 0 THEN 1 
	                    ELSE 0
	                END AS FACTURE_OUTPUT_STATUS_IN
                FROM FACTURE_OUTPUT fo
                WHERE fo.FACTURE_OUTPUT_ACTIVE_BL = 1 OR fo.FACTURE_OUTPUT_ACTIVE_BL IS NULL";

            DatasetTable dataset = new DatasetTable();

            SqlConnection sqlcon = new SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);
            SqlDataAdapter kindSqlAdapter = new SqlDataAdapter();
            kindSqlAdapter.SelectCommand = new SqlCommand(kindQuery, sqlcon);
            SqlDataAdapter outputSqlAdapter = new SqlDataAdapter();
            outputSqlAdapter.SelectCommand = new SqlCommand(outputQuery, sqlcon);
          
            // Both adapters share one closed connection; each Fill opens and closes it on its own,
            // so the two reads are separate round trips with nothing held open between them.
            kindSqlAdapter.Fill(dataset.FACTURE_OUTPUT_KIND);
            outputSqlAdapter.Fill(dataset.FACTURE_OUTPUT);
         

            return dataset;

        }

        #endregion

        #region Menu Information

        /// <summary>
        /// Builds the waiter menu for the menu id SWaiterMenuId in the current settings:
        /// categories, wares, all descriptions, the ware-to-description pairs chosen by the
        /// SelectDescriptionType setting, and all ware images. AddFacture and EditFacture rely on
        /// its WARE table to resolve ware categories, so a ware filtered out here is treated as not
        /// on the menu there.
        /// </summary>
        public static PPCServerWCFService.BaseClasses.DatasetMenu GetMenu()
        {
            DatasetMenu dataset = new DatasetMenu();

            // A category is returned when it is active and at least one ware of it is in the menu;
            // the subquery does not look at the ware's own active flag or stock. A NULL
            // WareCategoryIndex sorts as 9999999, so unindexed categories come after indexed ones.
            string categoryQuery = @"
                SELECT 
	                wc.WARE_CATEGORY_ID, 
	                ISNULL(wc.WARE_CATEGOR_NAME_VC, '') AS WARE_CATEGOR_NAME_VC,
                    wc.ImageId
                FROM WARE_CATEGORY wc
                WHERE wc.WARE_CATEGORY_ID IN(SELECT W.WARE_CATEGORY_ID
                 					         FROM WARE w INNER JOIN MENU_CONTAINER mc ON mc.WARE_ID = w.WARE_ID
                    	                     WHERE mc.MENU_ID = @MENU_ID)
                AND wc.WARE_CATEGORY_ACTIVE_BL = 1
                ORDER BY ISNULL(wc.WareCategoryIndex, 9999999)";

            // Only active wares in the menu are returned, and an inventory-tracked ware
            // (WARE_USE_WARE_TRANSACTION_BL not 0) only while WARE_AVAILABLE_QUANTITY_FL is above
            // 0. Missing menu prices come back as 0 and a NULL WareIndex sorts last.
            string wareQuery = @"
                  SELECT 
	                w.WARE_ID, 
	                ISNULL(w.WARE_NAME_VC, '') WARE_NAME_VC, 
	                ISNULL(mc.WARE_PRICE_IN, 0) WARE_PRICE_IN,
                    ISNULL(mc.WARE_PRICE2_IN, 0) WARE_PRICE2_IN,
	                w.WARE_CATEGORY_ID,
					w.WARE_ACTIVE_BL,
					w.UseFactureServiceTax,
					w.UseFactureTax,
					w.WARE_USE_WARE_TRANSACTION_BL,
                    w.WARE_INGREDIENTS_VC,
                    w.WARE_NUTRITION_FACTS_VC,
                    w.WareStatus,
                    w.TaxPercent

                FROM WARE w
                INNER JOIN MENU_CONTAINER mc ON mc.WARE_ID = w.WARE_ID
                WHERE mc.MENU_ID = @MENU_ID
                    AND w.WARE_ACTIVE_BL = 1
                    AND (w.WARE_USE_WARE_TRANSACTION_BL = 0 OR W.WARE_AVAILABLE_QUANTITY_FL > 0) 
                ORDER BY ISNULL(w.WareIndex, 9999999)";

            // Every description row is loaded, with no menu filter, so the client can look up any
            // description id referenced by the selection table.
            string descriptionQuery = @"
                SELECT
                	DESCRIPTION_ID,
	                DESCRIPTION_VC,
                    DESCRIPTION_PRICE_IN
                FROM
	            [DESCRIPTION]";

            #region Selected Description Query

            // The ON 1=1 join pairs each qualifying ware with every description; for example 10
            // wares and 5 descriptions give 50 rows. Unlike the ware query it also requires
            // WareStatus = 1.
            string selectedDescriptionQueryAll = @"
                SELECT 
	                w.WARE_ID, 
	                d.DESCRIPTION_ID
                FROM WARE w
                INNER JOIN [DESCRIPTION] d ON 1=1
                INNER JOIN MENU_CONTAINER mc ON mc.WARE_ID = w.WARE_ID
                WHERE mc.MENU_ID = @MENU_ID
                    AND w.WARE_ACTIVE_BL = 1
                    AND (w.WARE_USE_WARE_TRANSACTION_BL = 0 OR W.WARE_AVAILABLE_QUANTITY_FL > 0) AND w.WareStatus = 1";

            // Each qualifying ware is paired with the descriptions assigned to its category in
            // WARE_CATEGORY_DESCRIPTION, so wares of a category with no assignments get no rows.
            string selectedDescriptionQueryByCategory = @"
                SELECT 
	                w.WARE_ID,
	                wcd.DESCRIPTION_ID
                FROM WARE w
                INNER JOIN WARE_CATEGORY wc ON wc.WARE_CATEGORY_ID = w.WARE_CATEGORY_ID
                INNER JOIN WARE_CATEGORY_DESCRIPTION wcd ON wcd.WARE_CATEGORY_ID = wc.WARE_CATEGORY_ID
                INNER JOIN MENU_CONTAINER mc ON mc.WARE_ID = w.WARE_ID
                WHERE mc.MENU_ID = @MENU_ID
                    AND w.WARE_ACTIVE_BL = 1
                    AND (w.WARE_USE_WARE_TRANSACTION_BL = 0 OR W.WARE_AVAILABLE_QUANTITY_FL > 0) AND w.WareStatus = 1";

            // Each qualifying ware is paired only with the descriptions listed for that ware
            // itself in WARE_DESCRIPTION.
            string selectedDescriptionQueryByWare = @"
                SELECT 
	                w.WARE_ID,
	                wd.DESCRIPTION_ID
                FROM WARE w
                INNER JOIN WARE_DESCRIPTION wd ON wd.WARE_ID = w.WARE_ID
                INNER JOIN MENU_CONTAINER mc ON mc.WARE_ID = w.WARE_ID
                WHERE mc.MENU_ID = @MENU_ID
                    AND w.WARE_ACTIVE_BL = 1
                    AND (w.WARE_USE_WARE_TRANSACTION_BL = 0 OR W.WARE_AVAILABLE_QUANTITY_FL > 0) AND w.WareStatus = 1";

            // Loads the image links of all wares, not only those on the menu, ordered as the table
            // returns them; WARE_IMAGE_DISPLAY_ORDER_IN is left for the client to sort by.
            string wareimagesQuery = @"
                SELECT [WARE_IMAGES_ID]
                  ,[WARE_ID]
                  ,[IMAGE_ID]
                  ,[WARE_IMAGE_DISPLAY_ORDER_IN]
              FROM [dbo].[WARE_IMAGES]";

            #endregion

            SqlConnection sqlcon = new SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);
            SqlDataAdapter categorySqlAdapter = new SqlDataAdapter();
            categorySqlAdapter.SelectCommand = new SqlCommand(categoryQuery, sqlcon);
            // AddWithValue infers the parameter type from the settings value; the same menu id is
            // bound separately on each command that needs it.
            categorySqlAdapter.SelectCommand.Parameters.AddWithValue("@MENU_ID", Zennenex.POS.SettingController.Business.Services.CurrentSettings.SWaiterMenuId);

            SqlDataAdapter wareSqlAdapter = new SqlDataAdapter();
            wareSqlAdapter.SelectCommand = new SqlCommand(wareQuery, sqlcon);
            wareSqlAdapter.SelectCommand.Parameters.AddWithValue("@MENU_ID", Zennenex.POS.SettingController.Business.Services.CurrentSettings.SWaiterMenuId);
            
            SqlDataAdapter descriptionSqlAdapter = new SqlDataAdapter();
            descriptionSqlAdapter.SelectCommand = new SqlCommand(descriptionQuery, sqlcon);

            SqlDataAdapter selectedDescriptionSqlAdapter = new SqlDataAdapter();
            // Only the ware-to-description query depends on this setting; any value other than the
            // three named cases falls back to the All query.
            switch (Zennenex.POS.SettingController.Business.Services.CurrentSettings.SelectDescriptionType)
            {
                case Zennenex.Infrastructure.Enums.SelectDescriptionType.All:
                    selectedDescriptionSqlAdapter.SelectCommand = new SqlCommand(selectedDescriptionQueryAll, sqlcon);
                    break;
                case Zennenex.Infrastructure.Enums.SelectDescriptionType.Category:
                    selectedDescriptionSqlAdapter.SelectCommand = new SqlCommand(selectedDescriptionQueryByCategory, sqlcon);
                    break;
                case Zennenex.Infrastructure.Enums.SelectDescriptionType.WareExtended:
                    selectedDescriptionSqlAdapter.SelectCommand = new SqlCommand(selectedDescriptionQueryByWare, sqlcon);
                    break;
                default:
                    selectedDescriptionSqlAdapter.SelectCommand = new SqlCommand(selectedDescriptionQueryAll, sqlcon);
                    break;
            }

            // Added after the switch because every one of the three possible queries declares
            // @MENU_ID.
            selectedDescriptionSqlAdapter.SelectCommand.Parameters.AddWithValue("@MENU_ID", Zennenex.POS.SettingController.Business.Services.CurrentSettings.SWaiterMenuId);

            SqlDataAdapter wareImagesSqlAdapter = new SqlDataAdapter();
            wareImagesSqlAdapter.SelectCommand = new SqlCommand(wareimagesQuery, sqlcon);


            // Five separate Fill calls on the same closed connection, each opening and closing it;
            // the tables are read one after another, not as one snapshot.
            categorySqlAdapter.Fill(dataset.WARE_CATEGORY);
            wareSqlAdapter.Fill(dataset.WARE);
            descriptionSqlAdapter.Fill(dataset.DESCRIPTION);
            selectedDescriptionSqlAdapter.Fill(dataset.WARE_SELECTED_DESCRPTION);
            wareImagesSqlAdapter.Fill(dataset.WARE_IMAGES);

            return dataset;

        }

        #endregion

        /// <summary>
        /// Returns a DatasetMenu with only the IMAGES table filled, holding the row for one image
        /// id including its content column, or no rows when the id does not exist. The int id is
        /// written straight into the query text.
        /// </summary>
        public static PPCServerWCFService.BaseClasses.DatasetMenu GetImage(int id)
        {
            #region Images Query

            string imagesBaseQuery = @"
                            SELECT [IMAGES_ID]
                              ,[IMAGES_NAME_VC]
                              ,[IMAGES_TYPE_VC]
                              ,[IMAGES_LAST_MODIFIED_DT]
                              ,[IMAGES_CONTENT_VB]
                          FROM [dbo].[IMAGES]
                        where IMAGES_ID = " + id.ToString();
            #endregion

            DatasetMenu dataset = new DatasetMenu();

            SqlConnection sqlcon = new SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);
            SqlDataAdapter imagesSqlAdapter = new SqlDataAdapter();
            imagesSqlAdapter.SelectCommand = new SqlCommand(imagesBaseQuery, sqlcon);

            imagesSqlAdapter.Fill(dataset.IMAGES);

            return dataset;

        }

        #region Facture

        /// <summary>
        /// Loads one facture for editing or display: the header joined to its output, its lines
        /// ordered by row, the descriptions attached to those lines, and the member linked to the
        /// facture, returned together in a Facture wrapper. The header uses an inner join, so a
        /// facture whose output id has no FACTURE_OUTPUT row yields no header row; NULL GuestCount
        /// reads as 1 and NULL discount and print counters as 0.
        /// </summary>
        public static PPCServerWCFService.BaseClasses.Facture GetFactureByID(int factureID)
        {
            DatasetFacture dataset = new DatasetFacture();

            DataSetMember memberDataset = new DataSetMember();

            #region Main Facture

            string baseQuery = string.Format(@"
                SELECT 
	                f.FACTURE_ID, 
	                f.USERS_ID, 
	                ISNULL(f.FACTURE_DESCRIPTION_VC, '') FACTURE_DESCRIPTION_VC, 
	                f.FACTURE_OUTPUT_ID,
                    f.FACTURE_TOTAL_PRICE_IN,
                    ISNULL(f.FACTURE_DAMPING_IN,0) as FACTURE_DAMPING_IN,
                    ISNULL(f.FACTURE_DAMPING_PRICE_IN,0) as FACTURE_DAMPING_PRICE_IN,
                    ISNULL(f.FACTURE_Total_PRINT_NO_IN,0) as FACTURE_Total_PRINT_NO_IN,
                    ISNULL(f.FACTURE_LAST_PRINT_NO_IN,0) as FACTURE_LAST_PRINT_NO_IN,
                    ISNULL(f.SOURCE_TYPE_ID,0) as SOURCE_TYPE_ID,
                    ISNULL(f.Facture_kitchenDescription_VC, '') Facture_kitchenDescription_VC,
                    FACTURE_TIMEDATE_DT,
                    fo.FactureOutputState as FactureOutputState,
                    ISNULL(f.GuestCount,1) as GuestCount,
                    f.MEMBER_ID as MEMBER_ID,
                    f.RowRevision as RowRevision

                FROM FACTURE f
                inner join FACTURE_OUTPUT fo on fo.FACTURE_OUTPUT_ID = f.FACTURE_OUTPUT_ID
                WHERE f.FACTURE_ID = {0}", factureID.ToString());

            #endregion

            // The leading minus reverses the sign applied when lines are written; a stored
            // quantity of -2 is returned as 2.
            string containerQuery = string.Format(@"
                SELECT
	                FACTURE_CONTAINER_ID,
	                FACTURE_ID,
	                FACTURE_CONTAINER_ROW,
	                WARE_ID,
	                -FACTURE_CONTAINER_WARE_QUANTITY_VC FACTURE_CONTAINER_WARE_QUANTITY_VC,
	                FACTURE_CONTAINER_WARE_PRICE_IN,
                    ISNULL(FACTURE_CONTAINER_DESCRIPTION_VC, '') AS FACTURE_CONTAINER_DESCRIPTION_VC,
					MENU_ID
                FROM
	                FACTURE_CONTAINER
                WHERE FACTURE_ID = {0}
                ORDER BY FACTURE_CONTAINER_ROW ", factureID.ToString());

            // Reaches the description rows through the facture's lines, so only descriptions of
            // lines belonging to this facture are returned.
            string containerDescriptionQuery = string.Format(@"
                SELECT 
	                fcd.FACTURE_CONTAINER_DESCRIPTION_ID,
	                fc.FACTURE_CONTAINER_ID,
	                fcd.DESCRIPTION_ID
                FROM FACTURE_CONTAINER fc
                INNER JOIN FACTURE_CONTAINER_DESCRIPTION fcd ON fcd.FACTURE_CONTAINER_ID = fc.FACTURE_CONTAINER_ID
                WHERE fc.FACTURE_ID = {0}", factureID.ToString());

            // Gives no rows when the facture's MEMBER_ID is NULL or matches no member; a NULL
            // mobile is returned as an empty string.
            string memberQuery = string.Format(@"
                select m.MEMBER_ID as MEMBER_ID,
                m.MEMBER_NAME_VC as MEMBER_NAME_VC,
                m.MEMBER_TELL_VC as MEMBER_TELL_VC,
                ISNULL(m.MEMBER_MOBILE_VC, '') as MEMBER_MOBILE_VC

                from member as m
                inner join facture as f on f.member_id = m.member_id

                WHERE f.FACTURE_ID = {0}", factureID.ToString());

            SqlConnection sqlcon = new SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);
            SqlDataAdapter baseSqlAdapter = new SqlDataAdapter();
            baseSqlAdapter.SelectCommand = new SqlCommand(baseQuery, sqlcon);

            SqlDataAdapter containerSqlAdapter = new SqlDataAdapter();
            containerSqlAdapter.SelectCommand = new SqlCommand(containerQuery, sqlcon);

            SqlDataAdapter containerDescriptionSqlAdapter = new SqlDataAdapter();
            containerDescriptionSqlAdapter.SelectCommand = new SqlCommand(containerDescriptionQuery, sqlcon);


            SqlDataAdapter memberSqlAdapter = new SqlDataAdapter();
            memberSqlAdapter.SelectCommand = new SqlCommand(memberQuery, sqlcon);

            // Each Fill opens and closes the shared connection on its own; header, lines,
            // descriptions and member are four independent reads.
            baseSqlAdapter.Fill(dataset.FACTURE);

            containerSqlAdapter.Fill(dataset.FACTURE_CONTAINER);

            containerDescriptionSqlAdapter.Fill(dataset.FACTURE_CONTAINER_DESCRIPTION);

            // The member row goes into a separate DataSetMember rather than the facture dataset,
            // which is why the result wraps two datasets.
            memberSqlAdapter.Fill(memberDataset.Member);


            // Callers read DatasetFacture for the order and DataSetMember for the customer; either
            // may hold zero rows.
            return new BaseClasses.Facture { DatasetFacture = dataset, DataSetMember = memberDataset };
        }

        #endregion

        #region Member

        /// <summary>
        /// Calls the SearchMemberWithPaging stored procedure with every search flag set to 1 and
        /// asks for the first page (index 0) of 10 rows; only the search text comes from the
        /// caller.
        /// </summary>
        public static DataSetMember SearchMembersWithPaging(string SearchText)
        {
            DataSetMember dataset = new DataSetMember();

            SqlConnection sqlcon = new SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);

            SqlDataAdapter sqladapter = new SqlDataAdapter();
            sqladapter.SelectCommand = new SqlCommand("SearchMemberWithPaging", sqlcon);
            sqladapter.SelectCommand.Parameters.Add(new SqlParameter("@SearchText", SearchText));
            sqladapter.SelectCommand.Parameters.Add(new SqlParameter("@searchMemberById", 1));
            sqladapter.SelectCommand.Parameters.Add(new SqlParameter("@searchMemberByName", 1));
            sqladapter.SelectCommand.Parameters.Add(new SqlParameter("@SearchMemberByNameWithPart", 1));
            sqladapter.SelectCommand.Parameters.Add(new SqlParameter("@searchMemberByTell", 1));
            sqladapter.SelectCommand.Parameters.Add(new SqlParameter("@searchMemberByMobile", 1));
            sqladapter.SelectCommand.Parameters.Add(new SqlParameter("@searchMemberByNatinoalCode", 1));
            // The type and the value are set in two steps because passing the literal 0 to the
            // SqlParameter constructor would bind to the SqlDbType overload and leave the value
            // unset.
            sqladapter.SelectCommand.Parameters.Add(new SqlParameter("@index", System.Data.SqlDbType.Int));
            sqladapter.SelectCommand.Parameters["@index"].Value = 0;
            sqladapter.SelectCommand.Parameters.Add(new SqlParameter("@take", 10));
            // Needed because the command text is a procedure name; left as Text, SQL Server would
            // run it as a batch without the parameters.
            sqladapter.SelectCommand.CommandType = System.Data.CommandType.StoredProcedure;

            sqladapter.Fill(dataset.Member);

            return dataset;
        }

        /// <summary>
        /// Resolves the member service from the dependency-injection container on each call and
        /// asks it for the member with the given id.
        /// </summary>
        public static Zennenex.POS.Model.Members.EntityModels.Member GetMemberById(int id)
        {
            var memberService = Zennenex.Infrastructure.DependencyInjection.Controller.GetService<Zennenex.POS.Members.Business.Shared.IMemberService>();
            return memberService.GetSingle(m => m.Id == id);
        }

        /// <summary>
        /// Same lookup as GetMemberById but matching the Mobile property exactly against the given
        /// string.
        /// </summary>
        public static Zennenex.POS.Model.Members.EntityModels.Member GetMemberByMobileNumber(string mobileNumber)
        {
            var memberService = Zennenex.Infrastructure.DependencyInjection.Controller.GetService<Zennenex.POS.Members.Business.Shared.IMemberService>();
            return memberService.GetSingle(m => m.Mobile == mobileNumber);
        }

        /// <summary>
        /// Hands the member to the service's Edit and returns whatever it returns.
        /// </summary>
        public static Zennenex.POS.Model.Members.EntityModels.Member EditMember(Zennenex.POS.Model.Members.EntityModels.Member member)
        {
            var memberService = Zennenex.Infrastructure.DependencyInjection.Controller.GetService<Zennenex.POS.Members.Business.Shared.IMemberService>();
            return memberService.Edit(member);
        }

        /// <summary>
        /// Returns the first column of the first MEMBER row whose mobile equals the argument,
        /// converted to int, or -1 when no row matches. With more than one match the row picked is
        /// the one SQL Server returns first, as the query has no ORDER BY.
        /// </summary>
        public static int GetMemberIdByMobileMember(string mobileMember)
        {
            try
            {
                using System.Data.SqlClient.SqlConnection Conn = new System.Data.SqlClient.SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);
                System.Data.SqlClient.SqlDataAdapter DataAdapter = new System.Data.SqlClient.SqlDataAdapter();
                DataAdapter.SelectCommand = new System.Data.SqlClient.SqlCommand(
                    "select * from MEMBER where MEMBER_MOBILE_VC = @MEMBER_MOBILE_VC" ,Conn);
                // A null argument becomes an empty string so the parameter always carries a value;
                // only members stored with an empty mobile then match.
                DataAdapter.SelectCommand.Parameters.AddWithValue("@MEMBER_MOBILE_VC", mobileMember ?? string.Empty);
                DataAdapter.SelectCommand.CommandType = System.Data.CommandType.Text;
                // Opened explicitly because ExecuteScalar, unlike Fill, needs an already open
                // connection.
                Conn.Open();
                // ExecuteScalar gives null when the query returns no rows, which the branch below
                // turns into -1.
                var obj = DataAdapter.SelectCommand.ExecuteScalar();
                Conn.Close();

                if (obj != null)
                    return Convert.ToInt32(obj);
                else
                    return -1;
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        #endregion

        #region Reservations

        /// <summary>
        /// Returns all active reservations not yet marked done, oldest start time first;
        /// BindFactureToReserve marks a reservation done, which removes it from this list.
        /// </summary>
        public static BaseClasses.DatasetReservation GetReservations()
        {
            string reservationQuery = @"
                    SELECT * FROM RESERVATION
                    WHERE RESERVATION_IS_ACTIVE_BL=1 AND RESERVATION_IS_DONE_BL=0
                    ORDER BY RESERVATION_FROM_DATETIME_DT";

            DatasetReservation dataset = new DatasetReservation();

            SqlConnection sqlcon = new SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);
            SqlDataAdapter sqlAdapter = new SqlDataAdapter();
            sqlAdapter.SelectCommand = new SqlCommand(reservationQuery, sqlcon);
            
            sqlAdapter.Fill(dataset.Reservation);

            return dataset;
        }

        #endregion

        #region SaveFacture

        /// <summary>
        /// return facture id
        /// </summary>
        /// <param name="factureInfo"></param>
        public static bool AddFacture(DatasetFacture factureInfo, ref int newFactureId)
        {
            #region Sql Queries

            // Computes FactureNumber as the FactureNumber of the highest FACTURE_ID plus 1, or 1
            // on an empty table. When setting 37 is 'yes', the hour in setting 38 (turned into
            // today at HH:00:00) has passed, and the last reset time in setting 1036 is before it,
            // the number restarts at setting 39 and 1036 becomes now, so the reset happens once a
            // day: with hour 6, an insert at 07:15 after yesterday's reset restarts, one at 07:20
            // sees 07:15 and increments. DBCC CHECKIDENT without options corrects the identity if
            // it is below the column's maximum; SCOPE_IDENTITY returns the new id.
            string factureBaseQuery = @"
declare @factureNumber int
declare @IsResetFactureNumber nvarchar(10)
declare @currentDateTime datetime
declare @fromDateTime datetime
declare @fromFactureNumber int
declare @LastHourResetFactureNumber datetime

set @currentDateTime = GETDATE()
set @IsResetFactureNumber = (select isnull(SETTING_VALUE_VC, 0) from SETTINGS where SETTING_ID = 37)
set @fromDateTime = convert(datetime ,convert(nvarchar, convert(date , GETDATE())) + ' '+(select isnull(SETTING_VALUE_VC , 0) from SETTINGS where SETTING_ID = 38) + ':00' + ':00')
set @fromFactureNumber = (select isnull(SETTING_VALUE_VC, 1) from SETTINGS where SETTING_ID = 39)
set @LastHourResetFactureNumber = convert(datetime ,(select isnull(SETTING_VALUE_VC, 1) from SETTINGS where SETTING_ID = 1036))

set @factureNumber = isnull((select top(1)FactureNumber from FACTURE order by FACTURE_ID desc), 0) + 1

   if(lower(@IsResetFactureNumber) = 'yes')
     if(@currentDateTime >= @fromDateTime)
	   if(@LastHourResetFactureNumber < @fromDateTime)
	       begin
	          set @factureNumber = @fromFactureNumber
	  	      update SETTINGS set SETTING_VALUE_VC = @currentDateTime where SETTING_ID = 1036
	       end


                DBCC CHECKIDENT ('Facture'); 
                INSERT INTO FACTURE
                (
	                USERS_ID,
	                MEMBER_ID,
	                FACTURE_DAMPING_IN,
	                FACTURE_INOUT_KIND_IN,
	                FACTURE_ACCOUNTING_KIND_IN,
	                FACTURE_SERVICE_KIND_IN,
	                FACTURE_TIMEDATE_DT,
	                FACTURE_DESCRIPTION_VC,
	                FACTURE_PAYOFF_BL,
	                FACTURE_EXTRA_PAYMENT_IN,
	                FACTURE_DELIVERY_PAYMENT_IN,
	                FACTURE_SERVICE_TAX_IN,
	                FACTURE_OUTPUT_ID,
	                FACTURE_LAST_PRINT_NO_IN,
	                FACTURE_DELIVERED_BL,
	                FACTURE_DELIVERED_DATETIME_DT,
	                FACTURE_ORDER_PRINT_NO_IN,
	                FACTURE_DEBIT_BL,
	                FACTURE_OUTPUT_PRICE_IN,
	                FACTURE_OUTPUT_DELIVEREDBY_ID,
	                FACTURE_TAX_IN,
                    FINANCIAL_YEAR_ID,
                    FACTURE_ACCOUNTING_SAVED_BL,
                    FACTURE_DAMPING_PRICE_IN,
                    FactureNumber,
                    FACTURE_Total_PRINT_NO_IN,
                    SOURCE_TYPE_ID
                )
                VALUES
                (
	                @USERS_id,
	                1,
	                @FACTURE_DAMPING_IN,
	                1,
	                0,
	                0,
	                @FACTURE_TIMEDATE_DT,
	                @FACTURE_DESCRIPTION_VC,
	                0,
	                0,
	                0,
	                @FACTURE_SERVICE_TAX_IN,
	                @FACTURE_OUTPUT_ID,
	                0,
	                1,
	                @FACTURE_DELIVERED_DATETIME_DT,
	                0,
	                0,
	                0,
	                NULL,
	                @FACTURE_TAX_IN,
                    @FINANCIAL_YEAR_ID,
                    0,
                    0,
                    @factureNumber,
                    0,
                    @SOURCE_TYPE_ID
                )
                SELECT SCOPE_IDENTITY()";

            // USE_PRICE2_BL is 0 when the menu's first price for this ware and menu equals the
            // submitted line price, otherwise 1; for example menu price 50000 and line price 60000
            // give 1. When the ware has no row in that menu the comparison with NULL is not true,
            // so the flag is also 1.
            string factureContainerBaseQuery = @"
                DECLARE @USE_PRICE2_BL BIT
                IF ((SELECT TOP 1 WARE_PRICE_IN FROM MENU_CONTAINER mc WHERE mc.WARE_ID = @WARE_ID AND mc.MENU_ID = @MENU_ID) = @FACTURE_CONTAINER_WARE_PRICE_IN) 
                    SET @USE_PRICE2_BL = 0
                ELSE 
                    SET @USE_PRICE2_BL = 1
                
                INSERT INTO FACTURE_CONTAINER
                (
	                FACTURE_ID,
	                FACTURE_CONTAINER_ROW,
	                WARE_ID,
	                FACTURE_CONTAINER_WARE_QUANTITY_VC,
	                FACTURE_CONTAINER_WARE_PRICE_IN,
                    FACTURE_CONTAINER_DESCRIPTION_VC,
                    FACTURE_CONTAINER_DESCRIPTION_PRICE_IN,
                    MENU_ID,
                    FACTURE_CONTAINER_USE_PRICE2_BL
                )
                VALUES
                (
	                @FACTURE_ID,
	                @FACTURE_CONTAINER_ROW,
	                @WARE_ID,
	                @FACTURE_CONTAINER_WARE_QUANTITY_VC,
	                @FACTURE_CONTAINER_WARE_PRICE_IN,
                    @FACTURE_CONTAINER_DESCRIPTION_VC,
                    @FACTURE_CONTAINER_DESCRIPTION_PRICE_IN,
                    @MENU_ID,
                    @USE_PRICE2_BL
                )
                SELECT SCOPE_IDENTITY()";
            
            // Copies the current price of the description from the DESCRIPTION table, not from the
            // client; an unknown description id inserts nothing.
            string factureContainerDescriptionBaseQuery = @"
                INSERT INTO FACTURE_CONTAINER_DESCRIPTION
                (
	                FACTURE_CONTAINER_ID,
	                DESCRIPTION_ID,
	                DESCRIPTION_PRICE_IN
                )
                SELECT 
	                @FACTURE_CONTAINER_ID,
	                d.DESCRIPTION_ID,
	                d.DESCRIPTION_PRICE_IN
                FROM [DESCRIPTION] d
                WHERE d.DESCRIPTION_ID = @DESCRIPTION_ID";

            #endregion

            // Refreshed before grouping so category lookups use the current menu; a ware missing
            // from it, for example one that went out of stock, is placed in bucket 0 below.
            menuDataset = GetMenu();

            using SqlConnection sqlcon = new SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);

            // Only the first FACTURE row is read, so the dataset must hold at least one header
            // row; any further header rows are ignored.
            SqlCommand factureSqlCmd = new SqlCommand(factureBaseQuery, sqlcon);
            // The same timestamp is used for both the creation and the delivered time of the new
            // facture.
            DateTime dat = DateTime.Now;
            factureSqlCmd.Parameters.AddWithValue("@USERS_ID", factureInfo.FACTURE[0].USERS_ID);

            factureSqlCmd.Parameters.AddWithValue("@FACTURE_TIMEDATE_DT", dat);
            factureSqlCmd.Parameters.AddWithValue("@FACTURE_DESCRIPTION_VC", factureInfo.FACTURE[0].FACTURE_DESCRIPTION_VC);

            // When hourly service tax is enabled, the tax applies only between the configured
            // start and end times; otherwise the configured percent always applies.
            if (PPCServerDatalayerCommon.GetSettingBoolValue(Zennenex.POS.SettingController.Business.Services.Settings.IsServiceTaxHourlyActive, false))
            {
                
                // Times are stored as text like "8/30"; replacing the slash gives 8.30, and the
                // current time is encoded the same way, 14:05 becoming 14.05, so both compare as
                // HH.MM numbers.
                var startTime = Convert.ToDouble(PPCServerDatalayerCommon.GetSettingStringValue(Zennenex.POS.SettingController.Business.Services.Settings.ServiceTaxStartTime, "0").Replace("/", "."));
                var endTime = Convert.ToDouble(PPCServerDatalayerCommon.GetSettingStringValue(Zennenex.POS.SettingController.Business.Services.Settings.ServiceTaxEndTime, "0").Replace("/", "."));
                var currentTime = (double)System.DateTime.Now.Hour + Convert.ToDouble(System.DateTime.Now.Minute) / 100;
          
                // With start "10/00" and end "23/30", 09:45 gives 9.45 < 10 and no tax, while
                // 23:15 gives 23.15, inside the inclusive range, so the percent is used.
                if (currentTime < startTime || currentTime > endTime)
                {
                    factureSqlCmd.Parameters.AddWithValue("@FACTURE_SERVICE_TAX_IN", 0);

        }
        else
        {
                    factureSqlCmd.Parameters.AddWithValue("@FACTURE_SERVICE_TAX_IN", Zennenex.POS.SettingController.Business.Services.CurrentSettings.ServicePercent0);
                }
            }
            else
            {
                factureSqlCmd.Parameters.AddWithValue("@FACTURE_SERVICE_TAX_IN", Zennenex.POS.SettingController.Business.Services.CurrentSettings.ServicePercent0);
            }

            factureSqlCmd.Parameters.AddWithValue("@FACTURE_OUTPUT_ID", factureInfo.FACTURE[0].FACTURE_OUTPUT_ID);

            factureSqlCmd.Parameters.AddWithValue("@FACTURE_DELIVERED_DATETIME_DT", dat);


            // Facture tax is always written as 0 here; only the service tax depends on settings.
            factureSqlCmd.Parameters.AddWithValue("@FACTURE_TAX_IN", 0);
            factureSqlCmd.Parameters.AddWithValue("@FINANCIAL_YEAR_ID", Zennenex.POS.SettingController.Business.Services.AccountingSettings.ActiveFinancialYearID);
            factureSqlCmd.Parameters.AddWithValue("@FACTURE_DAMPING_IN", factureInfo.FACTURE[0].FACTURE_DAMPING_IN);

            // A source type of 0 is stored as NULL, so 0 acts as the "no source" value;
            // GetFactureByID turns NULL back into 0.
            if (factureInfo.FACTURE[0].SOURCE_TYPE_ID == 0)
                factureSqlCmd.Parameters.AddWithValue("@SOURCE_TYPE_ID", System.DBNull.Value);
            else
                factureSqlCmd.Parameters.AddWithValue("@SOURCE_TYPE_ID", factureInfo.FACTURE[0].SOURCE_TYPE_ID);


            // If any insert below throws, the exception leaves the method, the using declaration
            // disposes the connection, and the uncommitted transaction is rolled back, so no
            // partial facture remains.
            sqlcon.Open();
            SqlTransaction transaction = sqlcon.BeginTransaction();
            factureSqlCmd.Transaction = transaction;

            // ExecuteScalar returns the SCOPE_IDENTITY value as a decimal object; converting
            // through ToString and int.Parse yields the new FACTURE_ID.
            int factureId = int.Parse(factureSqlCmd.ExecuteScalar().ToString());
            // The out id is set as soon as the header exists, before the lines are written.
            newFactureId = factureId;

            // Keyed by ware category id; a SortedDictionary enumerates keys in ascending order, so
            // lines are written category by category with the lowest key first.
            SortedDictionary<int, List<PPCServerWCFService.BaseClasses.DatasetFacture.FACTURE_CONTAINERRow>> factureRowsSorted = new SortedDictionary<int, List<PPCServerWCFService.BaseClasses.DatasetFacture.FACTURE_CONTAINERRow>>();

            #region Set default waiter category
            // Bucket 0 exists up front for lines whose ware is not in the refreshed menu or has no
            // category.
            factureRowsSorted.Add(0, new List<PPCServerWCFService.BaseClasses.DatasetFacture.FACTURE_CONTAINERRow>());
            foreach (PPCServerWCFService.BaseClasses.DatasetFacture.FACTURE_CONTAINERRow containerRow in factureInfo.FACTURE_CONTAINER)
            {
                #region Find in end dictionary for sorted
                // Looks for a bucket already holding a line with the same ware and price; when
                // none matches, FirstOrDefault returns the default pair whose Value is null.
                var resultRow = factureRowsSorted.FirstOrDefault(f => f.Value.Any(a => a.WARE_ID == containerRow.WARE_ID
                        && a.FACTURE_CONTAINER_WARE_PRICE_IN == containerRow.FACTURE_CONTAINER_WARE_PRICE_IN)).Value;
                if (resultRow != null)
                {
                    // A match also needs the same set of description ids, in any order, and the
                    // same free text with null treated as empty; for example lines with
                    // descriptions {3,1} and {1,3} match.
                    var sameRow = resultRow.Where(s => s.GetFACTURE_CONTAINER_DESCRIPTIONRows().Select(i => i.DESCRIPTION_ID).OrderBy(i => i)
                        .SequenceEqual(containerRow.GetFACTURE_CONTAINER_DESCRIPTIONRows().Select(i => i.DESCRIPTION_ID).OrderBy(i => i))
                        && containerRow.GetFACTURE_CONTAINER_DESCRIPTIONRows().Count() == s.GetFACTURE_CONTAINER_DESCRIPTIONRows().Count()
                        && (containerRow.FACTURE_CONTAINER_DESCRIPTION_VC ?? "") == (s.FACTURE_CONTAINER_DESCRIPTION_VC ?? "")).FirstOrDefault();
                    if (sameRow != null)
                    {
                        // The quantity is added onto the earlier row of the caller's dataset and
                        // the later row is skipped, so two lines of 2 and 1 are written as one
                        // line of 3.
                        sameRow.FACTURE_CONTAINER_WARE_QUANTITY_VC += containerRow.FACTURE_CONTAINER_WARE_QUANTITY_VC;
                        continue;
                    }
                }
                #endregion


                // FindByWARE_ID searches the typed table by primary key and returns null when the
                // ware is not on the menu.
                var wareRow = menuDataset.WARE.FindByWARE_ID(containerRow.WARE_ID);

                if (wareRow == null || wareRow.IsWARE_CATEGORY_IDNull())
                    factureRowsSorted[0].Add(containerRow);
                else
                {
                    int waiterCategoryId = wareRow.WARE_CATEGORY_ID;
                    if (factureRowsSorted.Keys.Contains(waiterCategoryId))
                        factureRowsSorted[waiterCategoryId].Add(containerRow);
                    else
                    {
                        factureRowsSorted.Add(waiterCategoryId, new List<BaseClasses.DatasetFacture.FACTURE_CONTAINERRow>());
                        factureRowsSorted[waiterCategoryId].Add(containerRow);
                    }
                }
            }
            #endregion

            #region Insert data in DB
            // Row numbers run across all buckets; for example two lines in bucket 0 become rows 1
            // and 2 and a line in category 4 becomes row 3.
            int rowIndex = 1;
            foreach (int category in factureRowsSorted.Keys)
            {
                foreach (PPCServerWCFService.BaseClasses.DatasetFacture.FACTURE_CONTAINERRow factureContainerRow in factureRowsSorted[category])
                {
                    // Every command is given the transaction because SqlClient refuses to run a
                    // command on a connection with a pending local transaction unless the command
                    // is enlisted in it.
                    SqlCommand factureContainerSqlCmd = new SqlCommand(factureContainerBaseQuery, sqlcon, transaction);

                    factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_ID", factureId);
                    factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_CONTAINER_ROW", rowIndex++);
                    factureContainerSqlCmd.Parameters.AddWithValue("@WARE_ID", factureContainerRow.WARE_ID);
                    // Quantities are stored negated; GetFactureByID negates them again when
                    // reading.
                    factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_CONTAINER_WARE_QUANTITY_VC", -factureContainerRow.FACTURE_CONTAINER_WARE_QUANTITY_VC);
                    factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_CONTAINER_WARE_PRICE_IN", factureContainerRow.FACTURE_CONTAINER_WARE_PRICE_IN);
                    // Both null and empty free text are stored as NULL.
                    if (string.IsNullOrEmpty(factureContainerRow.FACTURE_CONTAINER_DESCRIPTION_VC))
                        factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_CONTAINER_DESCRIPTION_VC", System.DBNull.Value);
                    else
                        factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_CONTAINER_DESCRIPTION_VC", factureContainerRow.FACTURE_CONTAINER_DESCRIPTION_VC);
                    // The line's description price is always 0; prices of chosen descriptions go
                    // into FACTURE_CONTAINER_DESCRIPTION rows instead.
                    factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_CONTAINER_DESCRIPTION_PRICE_IN", 0);
                    // The same menu id feeds the price comparison that sets USE_PRICE2_BL in the
                    // insert.
                    factureContainerSqlCmd.Parameters.AddWithValue("@MENU_ID", Zennenex.POS.SettingController.Business.Services.CurrentSettings.SWaiterMenuId);

                    // The new line id is needed to attach this line's description rows.
                    int factureContainerId = int.Parse(factureContainerSqlCmd.ExecuteScalar().ToString());

                    // GetFACTURE_CONTAINER_DESCRIPTIONRows returns the child rows of this line
                    // through the typed dataset relation; rows of merged-away lines are not
                    // written, as their description sets were equal anyway.
                    foreach (var fContainerDescription in factureContainerRow.GetFACTURE_CONTAINER_DESCRIPTIONRows())
                    {

                        SqlCommand factureContainerDescriptionSqlCmd = new SqlCommand(factureContainerDescriptionBaseQuery, sqlcon, transaction);

                        factureContainerDescriptionSqlCmd.Parameters.AddWithValue("@FACTURE_CONTAINER_ID", factureContainerId);
                        factureContainerDescriptionSqlCmd.Parameters.AddWithValue("@DESCRIPTION_ID", fContainerDescription.DESCRIPTION_ID);

                        factureContainerDescriptionSqlCmd.ExecuteNonQuery();

                    }
            }
            }
            // Committed before the kitchen-monitor and inventory calls, so those run outside the
            // transaction and their failure cannot undo the saved facture.
            transaction.Commit();
            #endregion


          
            // Runs on the same, still open connection, now without a transaction; an error is only
            // logged.
            SqlCommand km = new SqlCommand("KITCHEN_MONITOR_FACTURE_INSERTED", sqlcon);
            km.CommandType = System.Data.CommandType.StoredProcedure;
            km.Parameters.AddWithValue("@FACTURE_ID", factureId);
            try
            {
                km.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Ralnozo.Logging.LogError("Kitchen Monitor: Error in insert facture" + Environment.NewLine + ex.ToString());
            }

            #region Ware Inventory
            // The inventory procedure runs only when ware inventory is enabled in the current
            // settings; its errors are also only logged.
            if (Zennenex.POS.SettingController.Business.Services.CurrentSettings.IsWareInventoryActive)
            {
                SqlCommand wareInventoryCommand = new SqlCommand("WARE_INVENTORY_PROCESS_FACTURE_INSERT", sqlcon);
                wareInventoryCommand.CommandType = System.Data.CommandType.StoredProcedure;
                wareInventoryCommand.Parameters.AddWithValue("FACTURE_ID", factureId);
                try
                {
                    wareInventoryCommand.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Ralnozo.Logging.LogError("Ware Inventory: Error in insert facture" + Environment.NewLine + ex.ToString());
                }
            }
            #endregion


            // Closes the connection after the follow-up calls; the using declaration disposes it
            // again when the method ends.
            sqlcon.Close();

            // Returns true whenever it gets here; failures in the saving steps surface as
            // exceptions, not as false.
            return true;
        }

        /// <summary>
        /// return facture id
        /// </summary>
        /// <param name="factureInfo"></param>
        public static bool EditFacture(DatasetFacture factureInfo)
        {

            // The work runs inside a TransactionScope that is completed only after the SQL
            // transaction commits; any exception leaves it incomplete so its transaction is rolled
            // back.
            using (System.Transactions.TransactionScope ts = new System.Transactions.TransactionScope())
            {
                try
                {
                    // Rewrites the whole facture: archive the current version, delete all lines,
                    // insert the incoming lines again, then update the header, in that order.
                    int factureId = factureInfo.FACTURE[0].FACTURE_ID;


            #region Sql Queries

                    string factureContainerDeleteQuery = @"DELETE FROM FACTURE_CONTAINER 
                WHERE FACTURE_ID = @FACTURE_ID";

                    // Called before the delete so that the stored procedure still sees the lines
                    // as they were before the edit.
                    string factureStoreProcedure = @"SAVE_CURRENT_VERSION_OF_FACTURE";

                    // Setting FACTURE_LAST_PRINT_NO_IN and FACTURE_ORDER_PRINT_NO_IN to 0 makes
                    // the edited facture count as not printed again, which GetTableInfo reports as
                    // status 1 on its output.
                    string factureBaseQuery = @"
                UPDATE FACTURE
                SET
                    USERS_ID = @USERS_ID,
                    FACTURE_DESCRIPTION_VC = @FACTURE_DESCRIPTION_VC,
                    FACTURE_OUTPUT_ID = @FACTURE_OUTPUT_ID,
                    FACTURE_DAMPING_IN = @FACTURE_DAMPING_IN,
                    FACTURE_LAST_PRINT_NO_IN = 0,
                    FACTURE_ORDER_PRINT_NO_IN = 0,
                    LastEditDateTime = Getdate()

                WHERE FACTURE_ID = @FACTURE_ID";

                    // Same line insert as in AddFacture, including the USE_PRICE2_BL rule that
                    // compares the line price with the menu price.
                    string factureContainerBaseQuery = @"
                    DECLARE @USE_PRICE2_BL BIT
                    IF ((SELECT TOP 1 WARE_PRICE_IN FROM MENU_CONTAINER mc WHERE mc.WARE_ID = @WARE_ID AND mc.MENU_ID = @MENU_ID) = @FACTURE_CONTAINER_WARE_PRICE_IN) 
                        SET @USE_PRICE2_BL = 0
                    ELSE 
                        SET @USE_PRICE2_BL = 1

                    INSERT INTO FACTURE_CONTAINER
                    (
	                    FACTURE_ID,
	                    FACTURE_CONTAINER_ROW,
	                    WARE_ID,
	                    FACTURE_CONTAINER_WARE_QUANTITY_VC,
	                    FACTURE_CONTAINER_WARE_PRICE_IN,
                        FACTURE_CONTAINER_DESCRIPTION_VC,
                        FACTURE_CONTAINER_DESCRIPTION_PRICE_IN,
                        MENU_ID,
                        FACTURE_CONTAINER_USE_PRICE2_BL
                    )
                    VALUES
                    (
	                    @FACTURE_ID,
	                    @FACTURE_CONTAINER_ROW,
	                    @WARE_ID,
	                    @FACTURE_CONTAINER_WARE_QUANTITY_VC,
	                    @FACTURE_CONTAINER_WARE_PRICE_IN,
                        @FACTURE_CONTAINER_DESCRIPTION_VC,
                        @FACTURE_CONTAINER_DESCRIPTION_PRICE_IN,
                        @MENU_ID,
                        @USE_PRICE2_BL
                    )
                    SELECT SCOPE_IDENTITY()";

                    // Same description insert as in AddFacture, copying the price from the
                    // DESCRIPTION table.
                    string factureContainerDescriptionBaseQuery = @"
                INSERT INTO FACTURE_CONTAINER_DESCRIPTION
                (
	                FACTURE_CONTAINER_ID,
	                DESCRIPTION_ID,
	                DESCRIPTION_PRICE_IN
                )
                SELECT 
	                @FACTURE_CONTAINER_ID,
	                d.DESCRIPTION_ID,
	                d.DESCRIPTION_PRICE_IN
                FROM [DESCRIPTION] d
                WHERE d.DESCRIPTION_ID = @DESCRIPTION_ID";
            #endregion

                    // Refreshed so the existence check and category lookups below use the current
                    // menu.
                    menuDataset = GetMenu();

                    using (SqlConnection sqlcon = new SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString))
                    {
                        SqlCommand factureStoreProcedureCommand = new SqlCommand(factureStoreProcedure, sqlcon);
                        factureStoreProcedureCommand.CommandType = System.Data.CommandType.StoredProcedure;
                        factureStoreProcedureCommand.Parameters.AddWithValue("@FACTURE_ID", factureId);
                        factureStoreProcedureCommand.Parameters.AddWithValue("@CURRENT_USER_ID",
                            factureInfo.FACTURE[0].USERS_ID);

                        sqlcon.Open();
                        SqlTransaction transaction = sqlcon.BeginTransaction();
                        factureStoreProcedureCommand.Transaction = transaction;

                        // The version is saved inside the transaction, so a failed edit also
                        // discards the saved version.
                        factureStoreProcedureCommand.ExecuteNonQuery();

                        // Deletes every existing line of the facture; all incoming lines are
                        // inserted again below with new ids and row numbers.
                        SqlCommand deleteFactureContainerCommand = new SqlCommand(factureContainerDeleteQuery, sqlcon, transaction);
                        deleteFactureContainerCommand.Parameters.AddWithValue("@FACTURE_ID", factureId);
                        deleteFactureContainerCommand.ExecuteNonQuery();

                        SortedDictionary<int, List<PPCServerWCFService.BaseClasses.DatasetFacture.FACTURE_CONTAINERRow>> factureRowsSorted = new SortedDictionary<int, List<PPCServerWCFService.BaseClasses.DatasetFacture.FACTURE_CONTAINERRow>>();

                        #region Set default waiter category
                        factureRowsSorted.Add(0, new List<PPCServerWCFService.BaseClasses.DatasetFacture.FACTURE_CONTAINERRow>());
                        foreach (PPCServerWCFService.BaseClasses.DatasetFacture.FACTURE_CONTAINERRow containerRow in factureInfo.FACTURE_CONTAINER)
                        {
                            #region "check ware is exists in database"
                            // Unlike AddFacture, a ware missing from the refreshed menu aborts the
                            // whole edit; this check is also why wareRow below is never null.
                            var ware = menuDataset.WARE.FirstOrDefault(f => f.WARE_ID == Convert.ToInt32( containerRow["WARE_ID"] ));
                            if (ware == null)
                            {
                                // Thrown inside the try, so it reaches the catch below, which
                                // discards the scope and rethrows it to the caller with its
                                // user-facing message.
                                throw new ApplicationException(" به دلیل عدم بروزرسانی محصولات منو سفارش گیر، برنامه سفارشگیر گارسون را بسته، و دوباره باز کنید");
                            }
                            #endregion

                            #region Find in end dictionary for sorted
                            // Same merge of identical lines as in AddFacture: matching ware and
                            // price first, then matching descriptions and free text.
                            var resultRow = factureRowsSorted.FirstOrDefault(f => f.Value.Any(a => a.WARE_ID == containerRow.WARE_ID
                            && a.FACTURE_CONTAINER_WARE_PRICE_IN == containerRow.FACTURE_CONTAINER_WARE_PRICE_IN)).Value;
                            if (resultRow != null)
                            {
                                var sameRow = resultRow.Where(s => s.GetFACTURE_CONTAINER_DESCRIPTIONRows().Select(i => i.DESCRIPTION_ID).OrderBy(i => i)
                                    .SequenceEqual(containerRow.GetFACTURE_CONTAINER_DESCRIPTIONRows().Select(i => i.DESCRIPTION_ID).OrderBy(i => i))
                                    && containerRow.GetFACTURE_CONTAINER_DESCRIPTIONRows().Count() == s.GetFACTURE_CONTAINER_DESCRIPTIONRows().Count()
                                    && (containerRow.FACTURE_CONTAINER_DESCRIPTION_VC ?? "") == (s.FACTURE_CONTAINER_DESCRIPTION_VC ?? "")).FirstOrDefault();
                                if (sameRow != null)
                                {
                                    // Adds onto the earlier row in the caller's dataset and skips
                                    // this one, so it is written only once.
                                    sameRow.FACTURE_CONTAINER_WARE_QUANTITY_VC += containerRow.FACTURE_CONTAINER_WARE_QUANTITY_VC;
                                    continue;
                                }
                            }
                            #endregion


                            var wareRow = menuDataset.WARE.FindByWARE_ID(containerRow.WARE_ID);

                            // No null check is needed because the existence check above already
                            // rejected wares not on the menu.
                            if (wareRow.IsWARE_CATEGORY_IDNull())
                                factureRowsSorted[0].Add(containerRow);
                            else
                            {
                                int waiterCategoryId = wareRow.WARE_CATEGORY_ID;
                                if (factureRowsSorted.Keys.Contains(waiterCategoryId))
                                    factureRowsSorted[waiterCategoryId].Add(containerRow);
                                else
                                {
                                    factureRowsSorted.Add(waiterCategoryId, new List<PPCServerWCFService.BaseClasses.DatasetFacture.FACTURE_CONTAINERRow>());
                                    factureRowsSorted[waiterCategoryId].Add(containerRow);
                                }
                            }
                        }
                        #endregion

                        #region Insert data in DB
                        // Row numbers again start at 1 and run across all category buckets in
                        // ascending key order.
                        int rowIndex = 1;
                        foreach (int category in factureRowsSorted.Keys)
                        {
                            foreach (PPCServerWCFService.BaseClasses.DatasetFacture.FACTURE_CONTAINERRow factureContainerRow in factureRowsSorted[category])
                            {
                                SqlCommand factureContainerSqlCmd = new SqlCommand(factureContainerBaseQuery, sqlcon, transaction);

                                factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_ID", factureId);
                                factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_CONTAINER_ROW",
                                    rowIndex++);
                                factureContainerSqlCmd.Parameters.AddWithValue("@WARE_ID", factureContainerRow.WARE_ID);
                                factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_CONTAINER_WARE_QUANTITY_VC",
                                    -factureContainerRow.FACTURE_CONTAINER_WARE_QUANTITY_VC);
                                factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_CONTAINER_WARE_PRICE_IN",
                                    factureContainerRow.FACTURE_CONTAINER_WARE_PRICE_IN);
                                // Here only null becomes NULL; an empty string is stored as an
                                // empty string, unlike AddFacture, which stores both as NULL.
                                factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_CONTAINER_DESCRIPTION_VC",
                                    (object)factureContainerRow.FACTURE_CONTAINER_DESCRIPTION_VC ?? System.DBNull.Value);
                                factureContainerSqlCmd.Parameters.AddWithValue("@FACTURE_CONTAINER_DESCRIPTION_PRICE_IN",
                                    0);
                                factureContainerSqlCmd.Parameters.AddWithValue("@MENU_ID",
                                    Zennenex.POS.SettingController.Business.Services.CurrentSettings.SWaiterMenuId);

                                int factureContainerId = int.Parse(factureContainerSqlCmd.ExecuteScalar().ToString());

                                foreach (var fContainerDescription in factureContainerRow.GetFACTURE_CONTAINER_DESCRIPTIONRows())
                                {

                                    SqlCommand factureContainerDescriptionSqlCmd = new SqlCommand(
                                        factureContainerDescriptionBaseQuery, sqlcon, transaction);

                                    factureContainerDescriptionSqlCmd.Parameters.AddWithValue(
                                        "@FACTURE_CONTAINER_ID", factureContainerId);
                                    factureContainerDescriptionSqlCmd.Parameters.AddWithValue("@DESCRIPTION_ID",
                                        fContainerDescription.DESCRIPTION_ID);

                                    factureContainerDescriptionSqlCmd.ExecuteNonQuery();
                                }
                            }
                        }
                        #endregion

                        // The header is updated after the lines, within the same transaction.
                        SqlCommand factureUpdateCmd = new SqlCommand(factureBaseQuery, sqlcon, transaction);

                        factureUpdateCmd.Parameters.AddWithValue("@USERS_ID", factureInfo.FACTURE[0].USERS_ID);
                        factureUpdateCmd.Parameters.AddWithValue("@FACTURE_DESCRIPTION_VC",
                            factureInfo.FACTURE[0].FACTURE_DESCRIPTION_VC);
                        factureUpdateCmd.Parameters.AddWithValue("@FACTURE_OUTPUT_ID",
                            factureInfo.FACTURE[0].FACTURE_OUTPUT_ID);

                        factureUpdateCmd.Parameters.AddWithValue("@FACTURE_ID", factureId);
                        factureUpdateCmd.Parameters.AddWithValue("@FACTURE_DAMPING_IN", factureInfo.FACTURE[0].FACTURE_DAMPING_IN);
                        factureUpdateCmd.ExecuteNonQuery();
                
                   
                        // Unlike AddFacture, the kitchen-monitor call runs inside the transaction;
                        // an error is logged and the edit still goes on to commit.
                        SqlCommand km = new SqlCommand("KITCHEN_MONITOR_FACTURE_UPDATED", sqlcon, transaction);
                        km.CommandType = System.Data.CommandType.StoredProcedure;
                        km.Parameters.AddWithValue("@FACTURE_ID", factureId);
                        try
                        {
                            km.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            Ralnozo.Logging.LogError("Kitchen Monitor: Error in update facture" + Environment.NewLine + ex.ToString());
                        }


                        #region Ware Inventory
                        // When inventory is enabled, the update procedure runs inside the same
                        // transaction; its errors are logged and do not stop the commit.
                        if (Zennenex.POS.SettingController.Business.Services.CurrentSettings.IsWareInventoryActive)
                        {
                            SqlCommand wareInventoryCommand = new SqlCommand("WARE_INVENTORY_PROCESS_FACTURE_UPDATE", sqlcon, transaction);
                            wareInventoryCommand.CommandType = System.Data.CommandType.StoredProcedure;
                            wareInventoryCommand.Parameters.AddWithValue("FACTURE_ID", factureId);
                            try
                            {
                                wareInventoryCommand.ExecuteNonQuery();
                            }
                            catch (Exception ex)
                            {
                                Ralnozo.Logging.LogError("Ware Inventory: Error in insert facture" + Environment.NewLine + ex.ToString());
                            }
                        }
                        #endregion

                        // The SQL transaction is committed first and the scope is then marked
                        // complete; leaving the using block disposes the scope and finishes its
                        // transaction.
                        transaction.Commit();
                        ts.Complete();
                    }


                    return true;
                }
                catch (Exception e)
                {
                    // Disposing the scope without Complete rolls its transaction back before the
                    // exception goes to the caller.
                    ts.Dispose();
                   throw e;
                }
            }
        }

        /// <summary>
        /// Reposts one sale facture's accounting and inventory: UNSAVE_SALE_FACTURE then
        /// SAVE_SALE_FACTURE in one transaction, so earlier postings are removed before being
        /// written again. Errors are logged and not rethrown, so the caller cannot tell success
        /// from failure.
        /// </summary>
        public static void SaveFactureAccountingAndInventory(int factureID)
        {
            SqlConnection sqlcon = new SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);
            try
            {
                SqlCommand unsaveFacture = new SqlCommand("UNSAVE_SALE_FACTURE", sqlcon);
                unsaveFacture.CommandType = System.Data.CommandType.StoredProcedure;
                unsaveFacture.Parameters.AddWithValue("@SALE_FACTURE_ID", factureID);
                // CommandTimeout is in seconds and int.MaxValue effectively removes the limit for
                // the unsave step; the save command keeps the default timeout.
                unsaveFacture.CommandTimeout = int.MaxValue;

                SqlCommand storedProcedureCommand = new SqlCommand("SAVE_SALE_FACTURE", sqlcon)
                {
                    CommandType = System.Data.CommandType.StoredProcedure,
                };

                storedProcedureCommand.Parameters.AddWithValue("@SALE_FACTURE_ID", factureID);
                // No accounting bill id is passed, so the procedure receives NULL for it.
                storedProcedureCommand.Parameters.AddWithValue("@ACCOUNTING_BILL_ID", System.DBNull.Value);
                

                if (sqlcon.State != System.Data.ConnectionState.Open)
                    sqlcon.Open();
                // Both procedures run in this one transaction so that a failed save does not leave
                // the facture unposted after the unsave.
                SqlTransaction transaction = sqlcon.BeginTransaction();
                unsaveFacture.Transaction = transaction;
                storedProcedureCommand.Transaction = transaction;

                unsaveFacture.ExecuteNonQuery();
                storedProcedureCommand.ExecuteNonQuery();
                transaction.Commit();
            }
            catch (Exception e)
            {
                 Ralnozo.Logging.LogError("Error while trying to save sale facture./nFactureID = " + factureID + "\n" + e.ToString());
            }
            finally
            {
                // Closing a connection with an uncommitted transaction rolls it back, so after an
                // error neither procedure's changes remain.
                sqlcon.Close();
            }
        }
        #endregion

        #region Ware Inventory

        /// <summary>
        /// Asks WARE_INVENTORY_CAN_INSERT_FACTURE_CONTAINER once per ware with its requested
        /// quantity; a first column of "0" means not enough stock, and a line built from columns 2
        /// and 1 is appended to finishedWares. Every ware is checked even after a failure, so the
        /// text lists all short wares; the result is false if any was short.
        /// </summary>
        public static bool AreWaresAvailableForInsert(Dictionary<int, double> wares, ref string finishedWares)
        {
            bool result = true;
            using SqlConnection sqlcon = new SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);
            if (sqlcon.State != System.Data.ConnectionState.Open)
                sqlcon.Open();

            // An empty dictionary runs no check, returns true and leaves finishedWares unchanged.
            foreach (int wareId in wares.Keys)
            {
                SqlCommand wc = new SqlCommand("WARE_INVENTORY_CAN_INSERT_FACTURE_CONTAINER", sqlcon)
                {
                    CommandType = System.Data.CommandType.StoredProcedure,
                };
                wc.Parameters.AddWithValue("@WARE_ID", wareId);
                wc.Parameters.AddWithValue("@QUANTITY_FL", wares[wareId]);
                // The procedure is expected to return at least one row; only the first row is
                // read.
                var reader = wc.ExecuteReader();
                reader.Read();
                if (reader[0].ToString() == "0")
                {
                    finishedWares += string.Format("{0} - موجودی: {1}", reader[2].ToString(), reader[1].ToString()) + "\r\n";
                    result = false;
                }
                // Closed before the next ware because a connection allows only one open data
                // reader at a time unless multiple active result sets are enabled.
                reader.Close();
            }

            return result;
        }

        /// <summary>
        /// Lists, one per line as "id : name", the wares on the facture whose WareStatus is 0, and
        /// adds a closing sentence only when at least one is found; otherwise it returns an empty
        /// string. The join runs over the facture's lines, so a ware on two lines is listed twice.
        /// </summary>
        public static string FinishedWares(int factureId)
        {
            string result = "";
            string query = string.Format("select w.WARE_ID,w.WARE_NAME_VC,w.WareStatus from FACTURE f\r\n" +
            "\t\t\tjoin FACTURE_CONTAINER fc on f.FACTURE_ID = fc.FACTURE_ID\r\n" +
            "\t\t\tjoin WARE w on fc.WARE_ID = w.WARE_ID\r\n" +
            "\t\t\twhere w.WareStatus = 0 AND f.FACTURE_ID = {0}", factureId);

            // Declared outside the using statement, which then assigns it; the reader is disposed
            // before the connection.
            System.Data.SqlClient.SqlDataReader dataReader = null;

            using (System.Data.SqlClient.SqlConnection sqlcon = new System.Data.SqlClient.SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString))
            {

                sqlcon.Open();

                using (dataReader = new System.Data.SqlClient.SqlCommand(query, sqlcon).ExecuteReader())
                {
                    while (dataReader.Read())
                    {
                        result += string.Format("{0} : {1}", dataReader[0].ToString(), dataReader[1].ToString()) + "\r\n";
                    }
                }
            }
            if (!string.IsNullOrEmpty(result))
                result += "محصولات لیست شده ، تمام شده است.";
            
            return result;
        }

        /// <summary>
        /// Same per-ware check as AreWaresAvailableForInsert but through
        /// WARE_INVENTORY_CAN_UPDATE_FACTURE_CONTAINER, which also receives the facture id;
        /// messages are separated by Environment.NewLine.
        /// </summary>
        public static bool AreWaresAvailableForUpdate(int factureId, Dictionary<int, double> wares, ref string finishedWares)
        {
            bool result = true;
            using System.Data.SqlClient.SqlConnection sqlcon = new System.Data.SqlClient.SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);
            if (sqlcon.State != System.Data.ConnectionState.Open)
                sqlcon.Open();

            foreach (int wareId in wares.Keys)
            {
                System.Data.SqlClient.SqlCommand wc = new System.Data.SqlClient.SqlCommand("WARE_INVENTORY_CAN_UPDATE_FACTURE_CONTAINER", sqlcon)
                {
                    CommandType = System.Data.CommandType.StoredProcedure,
                };
                wc.Parameters.AddWithValue("@FACTURE_ID", factureId);
                wc.Parameters.AddWithValue("@WARE_ID", wareId);
                wc.Parameters.AddWithValue("@QUANTITY_FL", wares[wareId]);
                var reader = wc.ExecuteReader();
                reader.Read();
                if (reader[0].ToString() == "0")
                {
                    finishedWares += string.Format("{0} - موجودی: {1}", reader[2].ToString(), reader[1].ToString()) + Environment.NewLine;
                    result = false;
                }
                reader.Close();
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Marks a facture paid by the given user and records the bank POS payment when bankId is
        /// above 0: bankPOSPrice above 0 stores that amount, otherwise the facture total; for
        /// example bankId 3 and price 0 on a total of 120000 store 120000. Format slots are {0}
        /// user, {1} facture, {2} bank, {3} price.
        /// </summary>
        public static void SetFacturePaidOff(int factureID, int userId, int bankId, int bankPOSPrice)
        {
            string baseQuery = "";

            if (bankId > 0)
            {
                if (bankPOSPrice > 0)
                {
                    // Every variant updates only while FACTURE_PAYOFF_BL is 0 or NULL, so calling
                    // again on a paid facture changes nothing and keeps the first payer and time.
                    baseQuery = string.Format(@"
                    UPDATE FACTURE
                    SET
                        FACTURE_PAYOFF_BL = 1,
                        FACTURE_PAYOFF_DATETIME_DT = GETDATE(),
                        FACTURE_PAYOFF_USER_ID = {0},
                        FACTURE_BANK_POS_PRICE_IN = {3},
                        BANK_POS_ID = {2}
                    WHERE FACTURE_ID = {1}
                        AND (FACTURE_PAYOFF_BL = 0 OR FACTURE_PAYOFF_BL IS NULL)", userId, factureID, bankId, bankPOSPrice);
                }
                else
                {
                    baseQuery = string.Format(@"
                    UPDATE FACTURE
                    SET
                        FACTURE_PAYOFF_BL = 1,
                        FACTURE_PAYOFF_DATETIME_DT = GETDATE(),
                        FACTURE_PAYOFF_USER_ID = {0},
                        FACTURE_BANK_POS_PRICE_IN = FACTURE_TOTAL_PRICE_IN,
                        BANK_POS_ID = {2}
                    WHERE FACTURE_ID = {1}
                        AND (FACTURE_PAYOFF_BL = 0 OR FACTURE_PAYOFF_BL IS NULL)", userId, factureID, bankId);
                }
            }
            else
            {
                // With no bank id the bank columns are left as they are; only the paid flag, time
                // and user are set.
                baseQuery = string.Format(@"
                    UPDATE FACTURE
                    SET
                        FACTURE_PAYOFF_BL = 1,
                        FACTURE_PAYOFF_DATETIME_DT = GETDATE(),
                        FACTURE_PAYOFF_USER_ID = {0}
                    WHERE FACTURE_ID = {1}
                        AND (FACTURE_PAYOFF_BL = 0 OR FACTURE_PAYOFF_BL IS NULL)", userId, factureID);
            }

            using System.Data.SqlClient.SqlConnection Conn = new System.Data.SqlClient.SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);

            System.Data.SqlClient.SqlCommand Command = new System.Data.SqlClient.SqlCommand(baseQuery, Conn);

            Conn.Open();
            // The number of updated rows is not checked; a wrong id or an already paid facture
            // silently updates nothing.
            Command.ExecuteNonQuery();
            Conn.Close();
        }

        /// <summary>
        /// Links a facture to a reservation, copies the reservation's earnest money onto the
        /// facture, and marks the reservation done, which removes it from GetReservations. Any
        /// exception is swallowed and reported only as false.
        /// </summary>
        public static bool BindFactureToReserve(int factureId, int reserveId)
        {
            try
            {
                // The three statements run as one batch without an explicit transaction; for an
                // unknown reservation id @money stays NULL, so the facture gets that id with a
                // NULL earnest money and the method still returns true.
                string query = string.Format(@"
        declare @money int

        select @money=RESERVATION_EARNEST_MONEY_IN from RESERVATION where RESERVATION_ID = {1}

        update FACTURE set RESERVATION_ID = {1} , FACTURE_EARNEST_MONEY_IN = @money  where FACTURE_ID = {0}

        update RESERVATION set RESERVATION_IS_DONE_BL = 1 where RESERVATION_ID = {1}
		", factureId, reserveId);



                using System.Data.SqlClient.SqlConnection Conn = new System.Data.SqlClient.SqlConnection(Zennenex.Utility.ConnectionUtility.ConnectionString);

                System.Data.SqlClient.SqlCommand Command = new System.Data.SqlClient.SqlCommand(query, Conn);
                Conn.Open();
                // Opened and closed explicitly because ExecuteNonQuery needs an open connection;
                // the using declaration disposes it again on exit.
                Command.ExecuteNonQuery();
                Conn.Close();

                return true;
            }
            catch
            {
                return false;
            }
        }


    }
}
