/*
 * Loads and saves restaurant sale data in SQL Server through ADO.NET: tables grouped by kind, the
 * menu, and factures with their lines and line descriptions. GetFactureByTableID looks up a
 * facture id for a table and then hands it to GetFactureByID, which fills a DatasetFacture that
 * callers can edit and send back to AddFacture or EditFacture. Line quantities are negated both
 * when lines are read and when they are written. A quantity of 2 in the dataset is stored as -2
 * and read back as 2. Every method opens its own connection from
 * ConnectionUtility.ConnectionString, so no call order is required between them.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Zennenex.POS.SettingController.Business;
using Zennenex.POS.SettingController.Data;
using Zennenex.Utility;

using PPCServerWCFService.BaseClasses;

namespace PPCServerWCFService
{
    /// <summary>
    /// Static data-access methods with no fields, so no state is shared between calls.
    /// </summary>
    class PPCServerDatalayerSale
    {
        /// <summary>
        /// Fills the table kinds whose FACTURE_OUTPUT_KIND_TYPE_ID is 1 and the tables of those
        /// kinds, keeping tables whose active flag is 1 or NULL.
        /// </summary>
        public static DatasetTable GetTableInfo()
        {
            string sqlQueryTableKind = @"
                SELECT
	                FACTURE_OUTPUT_KIND_ID,
	                ISNULL(FACTURE_OUTPUT_KIND_NAME_VC, '')FACTURE_OUTPUT_KIND_NAME_VC
                FROM
	                FACTURE_OUTPUT_KIND
                WHERE FACTURE_OUTPUT_KIND_TYPE_ID = 1";
            // FACTURE_OUTPUT_STATUS_IN is 1 when at least one facture on the table still has
            // FACTURE_LAST_PRINT_NO_IN = 0, otherwise 0. For example, a table with three factures
            // where one has a print number of 0 gets 1.
            string sqlQueryTable = @"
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
                INNER JOIN FACTURE_OUTPUT_KIND fok ON fok.FACTURE_OUTPUT_KIND_ID = fo.FACTURE_OUTPUT_KIND_ID
                WHERE fok.FACTURE_OUTPUT_KIND_TYPE_ID = 1
	                AND (fo.FACTURE_OUTPUT_ACTIVE_BL = 1 OR fo.FACTURE_OUTPUT_ACTIVE_BL IS NULL)";

            DatasetTable dsTable = new DatasetTable();
            SqlConnection con = new SqlConnection(ConnectionUtility.ConnectionString);
            SqlDataAdapter dalTableKind = new SqlDataAdapter();
            dalTableKind.SelectCommand = new SqlCommand(sqlQueryTableKind, con);
            SqlDataAdapter dalTable = new SqlDataAdapter();
            dalTable.SelectCommand = new SqlCommand(sqlQueryTable, con);

            // SqlDataAdapter.Fill opens a closed connection itself and closes it again afterwards,
            // so the two fills share the connection without an explicit Open.
            dalTableKind.Fill(dsTable.FACTURE_OUTPUT_KIND);
            dalTable.Fill(dsTable.FACTURE_OUTPUT);

            return dsTable;
        }

        /// <summary>
        /// Fills active ware categories sorted by name, the active wares priced for the waiter
        /// menu, and every row of the DESCRIPTION table.
        /// </summary>
        public static DatasetMenu GetMenu()
        {
            DatasetMenu dsMenu = new DatasetMenu();

            string sqlQueryWareCategory = @"
                SELECT 
	                wc.WARE_CATEGORY_ID, 
	                ISNULL(wc.WARE_CATEGOR_NAME_VC, '') AS WARE_CATEGOR_NAME_VC,
                    wc.ImageId
                FROM WARE_CATEGORY wc
                WHERE wc.WARE_CATEGORY_ACTIVE_BL = 1
                ORDER BY wc.WARE_CATEGOR_NAME_VC";
            // Prices come from MENU_CONTAINER, so the same ware can have different prices on
            // different menus, and a missing price becomes 0. Wares with a NULL WareIndex are
            // ordered after every indexed ware because they sort as 9999999.
            string sqlQueryWare = @"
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
                    w.WARE_NUTRITION_FACTS_VC

                FROM WARE w
                INNER JOIN MENU_CONTAINER mc ON mc.WARE_ID = w.WARE_ID
                WHERE mc.MENU_ID = @MENU_ID
                    AND w.WARE_ACTIVE_BL = 1
                ORDER BY ISNULL(w.WareIndex, 9999999)";
            string sqlQueryDescription = @"
                SELECT
                	DESCRIPTION_ID,
	                DESCRIPTION_VC,
                    DESCRIPTION_PRICE_IN
                FROM
	            [DESCRIPTION]";

            SqlConnection con = new SqlConnection(ConnectionUtility.ConnectionString);
            SqlDataAdapter dalWareCategory = new SqlDataAdapter();
            dalWareCategory.SelectCommand = new SqlCommand(sqlQueryWareCategory, con);
            SqlDataAdapter dalWare = new SqlDataAdapter();
            dalWare.SelectCommand = new SqlCommand(sqlQueryWare, con);
            // The menu id is read from the current settings at call time, so a change to
            // SWaiterMenuId takes effect on the next call.
            dalWare.SelectCommand.Parameters.AddWithValue("@MENU_ID", Services.CurrentSettings.SWaiterMenuId);
            SqlDataAdapter dalDescription = new SqlDataAdapter();
            dalDescription.SelectCommand = new SqlCommand(sqlQueryDescription, con);


            dalWareCategory.Fill(dsMenu.WARE_CATEGORY);
            dalWare.Fill(dsMenu.WARE);
            dalDescription.Fill(dsMenu.DESCRIPTION);

            return dsMenu;
        }

        /// <summary>
        /// Fills the facture header, its lines ordered by id, and the descriptions attached to
        /// those lines. An id with no facture gives empty tables rather than an error.
        /// </summary>
        public static DatasetFacture GetFactureByID(int factureID)
        {
            DatasetFacture dsFacture = new DatasetFacture();

            string sqlQueryFacture = string.Format(@"
                SELECT 
	                f.FACTURE_ID, 
	                f.USERS_ID, 
	                ISNULL(f.FACTURE_DESCRIPTION_VC, '') FACTURE_DESCRIPTION_VC, 
	                f.FACTURE_OUTPUT_ID,
                    ISNULL(f.SOURCE_TYPE_ID,0) as SOURCE_TYPE_ID
                FROM FACTURE f
                WHERE f.FACTURE_ID = {0}", factureID.ToString());

            // The negation turns the stored negative quantity back into the positive value the
            // dataset uses. AddFacture and EditFacture negate it again before writing.
            string sqlQueryFactureContainer = string.Format(@"
                SELECT
	                FACTURE_CONTAINER_ID,
	                FACTURE_ID,
	                FACTURE_CONTAINER_ROW,
	                WARE_ID,
	                -FACTURE_CONTAINER_WARE_QUANTITY_VC FACTURE_CONTAINER_WARE_QUANTITY_VC,
	                FACTURE_CONTAINER_WARE_PRICE_IN,
                    FACTURE_CONTAINER_DESCRIPTION_VC,
					MENU_ID
                FROM
	                FACTURE_CONTAINER
                WHERE FACTURE_ID = {0}
                ORDER BY FACTURE_CONTAINER_ID", factureID.ToString());

            // Descriptions are found through a join on FACTURE_CONTAINER, because
            // FACTURE_CONTAINER_DESCRIPTION links to a line rather than to the facture.
            string sqlQueryFactureContainerDescription = string.Format(@"
                SELECT
	                FACTURE_CONTAINER_DESCRIPTION_ID,
	                fcd.FACTURE_CONTAINER_ID,
	                fcd.DESCRIPTION_ID
                FROM FACTURE_CONTAINER_DESCRIPTION fcd
                INNER JOIN FACTURE_CONTAINER fc ON fc.FACTURE_CONTAINER_ID = fcd.FACTURE_CONTAINER_ID
                WHERE fc.FACTURE_ID = {0}", factureID.ToString());

            SqlConnection con = new SqlConnection(ConnectionUtility.ConnectionString);
            SqlDataAdapter dalFacture = new SqlDataAdapter();
            dalFacture.SelectCommand = new SqlCommand(sqlQueryFacture, con);
            SqlDataAdapter dalFactureContainer = new SqlDataAdapter();
            dalFactureContainer.SelectCommand = new SqlCommand(sqlQueryFactureContainer, con);
            SqlDataAdapter dalFactureContainerDescription = new SqlDataAdapter();
            dalFactureContainerDescription.SelectCommand = new SqlCommand(sqlQueryFactureContainerDescription, con);

            dalFacture.Fill(dsFacture.FACTURE);
            dalFactureContainer.Fill(dsFacture.FACTURE_CONTAINER);
            dalFactureContainerDescription.Fill(dsFacture.FACTURE_CONTAINER_DESCRIPTION);

            return dsFacture;
        }

        /// <summary>
        /// Returns the newest unpaid facture of a table, or the table's newest facture of any kind
        /// if none is unpaid, or an empty dataset if the table has no factures. For example, with
        /// factures 10 (paid), 11 (unpaid) and 12 (paid), it returns 11. With only 10 and 12, both
        /// paid, it returns 12.
        /// </summary>
        public static DatasetFacture GetFactureByTableID(int tableID)
        {
            string sqlQuery = string.Format(@"
            SELECT TOP 1 
	            FACTURE_ID 
            FROM FACTURE f 
            WHERE f.FACTURE_OUTPUT_ID = {0}
                AND f.FACTURE_PAYOFF_BL = 0
            ORDER BY f.FACTURE_ID DESC ", tableID.ToString());

            string sqlQueryAllHistory = string.Format(@"
            SELECT TOP 1 
	            FACTURE_ID 
            FROM FACTURE f 
            WHERE f.FACTURE_OUTPUT_ID = {0}
            ORDER BY f.FACTURE_ID DESC ", tableID.ToString());

            SqlConnection con = new SqlConnection(ConnectionUtility.ConnectionString);
            SqlCommand cmdFactureID = new SqlCommand(sqlQuery, con);
            con.Open();
            // ExecuteScalar returns null when the query yields no row, and that null is what
            // triggers the fallback to all history.
            object factureID = cmdFactureID.ExecuteScalar();
            if (factureID == null)
            {
                factureID = new SqlCommand(sqlQueryAllHistory, con).ExecuteScalar();
            }
            con.Close();
            // Both queries run before this check, so null here means the table has no factures at
            // all.
            if (factureID == null)
                return new DatasetFacture();

            return GetFactureByID((int)factureID);
        }

        /// <summary>
        /// Inserts a new facture from the first FACTURE row, then each line with its descriptions,
        /// then the damping price. The new identity is passed back through newFactureId. The return
        /// value is true whenever the method finishes without throwing.
        /// </summary>
        public static bool AddFacture(DatasetFacture factureInfo, ref int newFactureId)
        {
            // The batch computes FactureNumber as the newest facture's number plus one, for
            // example 57 + 1 = 58. When the reset setting is 'yes', the current time is at or past
            // today's reset hour, and the last reset happened before that hour, the number
            // restarts at the configured start and the last reset time is set to now. A start hour
            // of 6 gives 06:00:00 today; at 07:10 with the last reset yesterday the number
            // restarts, and a later call today sees 07:10 >= 06:00 and keeps counting.
            string sqlQueryFacture = @"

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
	                FACTURE_GUEST_COUNT_IN,
                    --FACTURE_TAX_IN,
                    FactureNumber,
                    FACTURE_Total_PRINT_NO_IN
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
	                0,
	                0,
                    --@FACTURE_TAX_IN,
                    @factureNumber,
                    0
                )
                SELECT SCOPE_IDENTITY()";

            string sqlQueryFactureContainer = @"
                INSERT INTO FACTURE_CONTAINER
                (
	                FACTURE_ID,
	                FACTURE_CONTAINER_ROW,
	                WARE_ID,
	                FACTURE_CONTAINER_WARE_QUANTITY_VC,
	                FACTURE_CONTAINER_WARE_PRICE_IN,
                    FACTURE_CONTAINER_DESCRIPTION_VC
                )
                VALUES
                (
	                @FACTURE_ID,
	                @FACTURE_CONTAINER_ROW,
	                @WARE_ID,
	                @FACTURE_CONTAINER_WARE_QUANTITY_VC,
	                @FACTURE_CONTAINER_WARE_PRICE_IN,
                    @FACTURE_CONTAINER_DESCRIPTION_VC
                )
                SELECT SCOPE_IDENTITY( )
                ";

            // The stored procedure is called once per description row and receives the new line id
            // and the description id.
            string StoreProcedure_FactureContainerDesciption = "INSERT_FACTURE_CONTAINER_DESCRIPTION";

            string sqlQueryFactureDampingPrice = @"UPDATE FACTURE 
                SET 
                    FACTURE_DAMPING_PRICE_IN = @FACTURE_DAMPING_PRICE_IN
                WHERE FACTURE_ID = @FACTURE_ID";

            int factureID;

            using SqlConnection con = new SqlConnection(ConnectionUtility.ConnectionString);
            SqlCommand cmdFacture = new SqlCommand(sqlQueryFacture, con);
            // One timestamp is used for both FACTURE_TIMEDATE_DT and
            // FACTURE_DELIVERED_DATETIME_DT, so the two columns are equal. It comes from the
            // application server's clock, while the numbering batch uses the database's GETDATE().
            DateTime timeDate = DateTime.Now;
            cmdFacture.Parameters.AddWithValue("@USERS_id", factureInfo.FACTURE[0].USERS_ID);
            cmdFacture.Parameters.AddWithValue("@FACTURE_TIMEDATE_DT", timeDate);
            cmdFacture.Parameters.AddWithValue("@FACTURE_DESCRIPTION_VC", factureInfo.FACTURE[0].FACTURE_DESCRIPTION_VC);
            // With the hourly setting off, the service tax is always ServicePercent0. With it on,
            // the tax is that percent only inside the configured hour window and 0 outside it.
            if (PPCServerDatalayerCommon.GetSettingBoolValue(Services.Settings.IsServiceTaxHourlyActive, false))
            {
                // A setting such as "22/30" becomes "22.30" and parses as 22.30, so the window
                // bounds use the same hour.minute form as timeHour.
                double serviceTaxFromHour = Convert.ToDouble(PPCServerDatalayerCommon.GetSettingStringValue(Services.Settings.ServiceTaxStartTime, "0").Replace("/", "."));
                double serviceTaxToHour = Convert.ToDouble(PPCServerDatalayerCommon.GetSettingStringValue(Services.Settings.ServiceTaxEndTime, "0").Replace("/", "."));

                // Minutes are divided by 100, not 60, to match the hour.minute form. For example,
                // 14:35 becomes 14.35, which lies inside a 12.00 to 22.30 window.
                double timeHour = DateTime.Now.Hour + (Convert.ToDouble(DateTime.Now.Minute) / 100);
                // Both bounds are inclusive: at exactly the start or end value, the percent still
                // applies.
                if (timeHour < serviceTaxFromHour || timeHour > serviceTaxToHour)
                {
                    cmdFacture.Parameters.AddWithValue("@FACTURE_SERVICE_TAX_IN", 0);
                }
                else
                    cmdFacture.Parameters.AddWithValue("@FACTURE_SERVICE_TAX_IN", Services.CurrentSettings.ServicePercent0);
            }
            else
                cmdFacture.Parameters.AddWithValue("@FACTURE_SERVICE_TAX_IN", Services.CurrentSettings.ServicePercent0);
            cmdFacture.Parameters.AddWithValue("@FACTURE_OUTPUT_ID", factureInfo.FACTURE[0].FACTURE_OUTPUT_ID);
            cmdFacture.Parameters.AddWithValue("@FACTURE_DELIVERED_DATETIME_DT", timeDate);
            cmdFacture.Parameters.AddWithValue("@FACTURE_DAMPING_IN", factureInfo.FACTURE[0].FACTURE_DAMPING_IN);
            con.Open();
            // The first result set is the SCOPE_IDENTITY() selected at the end of the batch, which
            // is the FACTURE_ID just inserted.
            SqlDataReader drIdentity = cmdFacture.ExecuteReader(CommandBehavior.SingleRow);
            drIdentity.Read();
            // SCOPE_IDENTITY() returns a numeric value, so it is converted through its string form
            // into an int.
            factureID = Int32.Parse(drIdentity[0].ToString());
            newFactureId = factureID;
            drIdentity.Close();
            // Lines are inserted in dataset order, and FACTURE_CONTAINER_ROW is copied from the
            // dataset unchanged.
            foreach (DatasetFacture.FACTURE_CONTAINERRow rowFC in factureInfo.FACTURE_CONTAINER)
            {
                // The dataset's own line id is kept because the description rows refer to it. The
                // database assigns the line a new id.
                int oldFactureContainerID = rowFC.FACTURE_CONTAINER_ID;
                int factureContainerID = 0;
                SqlCommand cmdFactureContainer = new SqlCommand(sqlQueryFactureContainer, con);
                cmdFactureContainer.Parameters.AddWithValue("@FACTURE_ID", factureID);
                cmdFactureContainer.Parameters.AddWithValue("@FACTURE_CONTAINER_ROW", rowFC.FACTURE_CONTAINER_ROW);
                cmdFactureContainer.Parameters.AddWithValue("@WARE_ID", rowFC.WARE_ID);
                cmdFactureContainer.Parameters.AddWithValue("@FACTURE_CONTAINER_WARE_QUANTITY_VC", -rowFC.FACTURE_CONTAINER_WARE_QUANTITY_VC);
                cmdFactureContainer.Parameters.AddWithValue("@FACTURE_CONTAINER_WARE_PRICE_IN", rowFC.FACTURE_CONTAINER_WARE_PRICE_IN);
                // A null description is sent as DBNull.Value because a parameter whose Value is
                // null is treated as not supplied.
                cmdFactureContainer.Parameters.AddWithValue("@FACTURE_CONTAINER_DESCRIPTION_VC", (object)rowFC.FACTURE_CONTAINER_DESCRIPTION_VC ?? DBNull.Value);
                SqlDataReader drIdentityContainer = cmdFactureContainer.ExecuteReader(CommandBehavior.SingleRow);
                drIdentityContainer.Read();
                // This is the new database id of the line, and it replaces the old dataset id when
                // the descriptions are written.
                factureContainerID = Int32.Parse(drIdentityContainer[0].ToString());
                drIdentityContainer.Close();
                //insert FACTURE_CONTAINER_DESCRIPTION
                DatasetFacture.FACTURE_CONTAINER_DESCRIPTIONRow[] rowFCD = (DatasetFacture.FACTURE_CONTAINER_DESCRIPTIONRow[])factureInfo.FACTURE_CONTAINER_DESCRIPTION.Select(string.Format("FACTURE_CONTAINER_ID = {0}", oldFactureContainerID.ToString()));
                // Each description row matched by the old line id is written against the new line
                // id. A line with no matching rows writes none.
                for (int i = 0; i < rowFCD.Length; i++)
                {
                    SqlCommand cmdFacktureContainerDescription = new SqlCommand(StoreProcedure_FactureContainerDesciption, con);
                    cmdFacktureContainerDescription.CommandType = CommandType.StoredProcedure;
                    cmdFacktureContainerDescription.Parameters.AddWithValue("@FACTURE_CONTAINER_ID", factureContainerID);
                    cmdFacktureContainerDescription.Parameters.AddWithValue("@DESCRIPTION_ID", rowFCD[i].DESCRIPTION_ID);
                    cmdFacktureContainerDescription.ExecuteNonQuery();
                }
            }

            // The damping price is written in a separate UPDATE after the facture row exists.
            SqlCommand cmdFactureDampingPrice = new SqlCommand(sqlQueryFactureDampingPrice, con);
            cmdFactureDampingPrice.Parameters.AddWithValue("@FACTURE_DAMPING_PRICE_IN", factureInfo.FACTURE[0].FACTURE_DAMPING_PRICE_IN);
            cmdFactureDampingPrice.Parameters.AddWithValue("@FACTURE_ID", factureID);
            // Any exception from this update is caught and ignored, so the method still returns
            // true.
            try
            {
                cmdFactureDampingPrice.ExecuteNonQuery();
            }
            catch { }

            con.Close();

            return true;
        }

        /// <summary>
        /// Saves the current version through SAVE_CURRENT_VERSION_OF_FACTURE, updates the header,
        /// deletes every line and line description, and rewrites the lines from the dataset. All of
        /// this runs in one transaction, so either every step is committed or none is.
        /// </summary>
        public static bool EditFacture(DatasetFacture factureInfo)
        {
            // Deletes all lines of the facture. It runs only after the line descriptions have been
            // removed.
            string sqlQueryFactureContainerDelete = @"DELETE FROM FACTURE_CONTAINER 
                WHERE FACTURE_ID = @FACTURE_ID";
            // The subquery finds descriptions through the facture's current lines, so this delete
            // must run before the lines are deleted. Run afterwards, the subquery would match
            // nothing.
            string sqlQueryDeleteAllFactureContainerDescription = @"
                DELETE FACTURE_CONTAINER_DESCRIPTION
                WHERE FACTURE_CONTAINER_ID IN 
                    (SELECT fc.FACTURE_CONTAINER_ID
                    FROM FACTURE_CONTAINER fc
                    WHERE fc.FACTURE_ID = @FACTURE_ID)";

            // The snapshot procedure runs first inside the transaction, so it records the facture
            // as it was before the edit.
            string sqlInsertHistory = "SAVE_CURRENT_VERSION_OF_FACTURE";

            string sqlQueryFacture = @"
                UPDATE FACTURE
                SET
                    USERS_ID = @USERS_ID,
                    FACTURE_DESCRIPTION_VC = @FACTURE_DESCRIPTION_VC,
                    FACTURE_OUTPUT_ID = @FACTURE_OUTPUT_ID,
                    FACTURE_DAMPING_IN = @FACTURE_DAMPING_IN
                WHERE FACTURE_ID = @FACTURE_ID";

            // This matches an existing line by order and ware, so each ware appears at most once
            // per order: a second line of the same ware adds its quantity to the first and returns
            // that line's id.
            string sqlQueryFactureContainer = @"
                IF EXISTS(SELECT * FROM FACTURE_CONTAINER WHERE FACTURE_ID = @FACTURE_ID AND WARE_ID = @WARE_ID)
                BEGIN
	                UPDATE FACTURE_CONTAINER
	                SET
	                    FACTURE_CONTAINER_ROW = @FACTURE_CONTAINER_ROW,
	                    WARE_ID = @WARE_ID,
	                    FACTURE_CONTAINER_WARE_QUANTITY_VC = FACTURE_CONTAINER_WARE_QUANTITY_VC + @FACTURE_CONTAINER_WARE_QUANTITY_VC,
	                    FACTURE_CONTAINER_WARE_PRICE_IN = @FACTURE_CONTAINER_WARE_PRICE_IN,
                        FACTURE_CONTAINER_DESCRIPTION_VC = @FACTURE_CONTAINER_DESCRIPTION_VC
	                WHERE FACTURE_ID = @FACTURE_ID
		                AND WARE_ID = @WARE_ID
                    SELECT FACTURE_CONTAINER_ID FROM FACTURE_CONTAINER WHERE FACTURE_ID = @FACTURE_ID AND WARE_ID = @WARE_ID
                END
                ELSE
                BEGIN
                    INSERT INTO FACTURE_CONTAINER
                    (
	                    FACTURE_ID,
	                    FACTURE_CONTAINER_ROW,
	                    WARE_ID,
	                    FACTURE_CONTAINER_WARE_QUANTITY_VC,
	                    FACTURE_CONTAINER_WARE_PRICE_IN,
                        FACTURE_CONTAINER_DESCRIPTION_VC
                    )
                    VALUES
                    (
	                    @FACTURE_ID,
	                    @FACTURE_CONTAINER_ROW,
	                    @WARE_ID,
	                    @FACTURE_CONTAINER_WARE_QUANTITY_VC,
	                    @FACTURE_CONTAINER_WARE_PRICE_IN,
                        @FACTURE_CONTAINER_DESCRIPTION_VC
                    )
                    SELECT SCOPE_IDENTITY()
                END";

            string StoreProcedure_FactureContainerDesciption = "INSERT_FACTURE_CONTAINER_DESCRIPTION";

            string sqlQueryFactureDampingPrice = @"UPDATE FACTURE 
                SET 
                    FACTURE_DAMPING_PRICE_IN = @FACTURE_DAMPING_PRICE_IN
                WHERE FACTURE_ID = @FACTURE_ID";
            using SqlConnection con = new SqlConnection(ConnectionUtility.ConnectionString);
            // The history and header commands are created before the transaction exists and are
            // attached to it once it has begun, since commands on a connection with an open
            // transaction must belong to it.
            SqlCommand cmdFactureHistory = new SqlCommand(sqlInsertHistory, con);
            cmdFactureHistory.CommandType = CommandType.StoredProcedure;
            cmdFactureHistory.Parameters.AddWithValue("@FACTURE_ID", factureInfo.FACTURE[0].FACTURE_ID);
            cmdFactureHistory.Parameters.AddWithValue("@CURRENT_USER_ID", factureInfo.FACTURE[0].USERS_ID);
            SqlCommand cmdFacture = new SqlCommand(sqlQueryFacture, con);
            cmdFacture.Parameters.AddWithValue("@USERS_ID", factureInfo.FACTURE[0].USERS_ID);
            cmdFacture.Parameters.AddWithValue("@FACTURE_DESCRIPTION_VC", factureInfo.FACTURE[0].FACTURE_DESCRIPTION_VC);
            cmdFacture.Parameters.AddWithValue("@FACTURE_OUTPUT_ID", factureInfo.FACTURE[0].FACTURE_OUTPUT_ID);
            cmdFacture.Parameters.AddWithValue("@FACTURE_ID", factureInfo.FACTURE[0].FACTURE_ID);
            cmdFacture.Parameters.AddWithValue("@FACTURE_DAMPING_IN", factureInfo.FACTURE[0].FACTURE_DAMPING_IN);
            con.Open();
            // If any step throws before Commit, the using declaration disposes the connection and
            // the uncommitted transaction is rolled back.
            SqlTransaction transaction = con.BeginTransaction();
            cmdFactureHistory.Transaction = transaction;
            cmdFacture.Transaction = transaction;
            // The snapshot is taken before the UPDATE and the deletes change the facture.
            cmdFactureHistory.ExecuteNonQuery();
            cmdFacture.ExecuteNonQuery();

            // The descriptions delete must come before the lines delete, as the description query
            // depends on the existing lines.
            SqlCommand cmdDeleteAll = new SqlCommand(sqlQueryDeleteAllFactureContainerDescription, con, transaction);
            cmdDeleteAll.Parameters.AddWithValue("@FACTURE_ID", factureInfo.FACTURE[0].FACTURE_ID);
            cmdDeleteAll.ExecuteNonQuery();

            // After this delete, the IF EXISTS in the upsert matches only lines written earlier in
            // the same loop. Two dataset rows for ware 5 with quantities 1 and 2 are therefore
            // merged into one line stored as -1 + -2 = -3.
            SqlCommand cmdFactureContainerDelete = new SqlCommand(sqlQueryFactureContainerDelete, con, transaction);
            cmdFactureContainerDelete.Parameters.AddWithValue("@FACTURE_ID", factureInfo.FACTURE[0].FACTURE_ID);
            cmdFactureContainerDelete.ExecuteNonQuery();
            // Row numbers are renumbered from 1 instead of copied from the dataset. The counter
            // also advances on a merged row, so stored row numbers can skip a value.
            int rowNum = 1;
            foreach (DatasetFacture.FACTURE_CONTAINERRow rowFC in factureInfo.FACTURE_CONTAINER)
            {
                int oldFactureContainerID = rowFC.FACTURE_CONTAINER_ID;
                int factureContainerID = 0;
                SqlCommand cmdFactureContainer = new SqlCommand(sqlQueryFactureContainer, con, transaction);
                cmdFactureContainer.Parameters.AddWithValue("@FACTURE_ID", factureInfo.FACTURE[0].FACTURE_ID);
                // On a merged ware, the later row's row number, price and description overwrite
                // the earlier ones, while the quantities are added together.
                cmdFactureContainer.Parameters.AddWithValue("@FACTURE_CONTAINER_ROW", rowNum++);
                cmdFactureContainer.Parameters.AddWithValue("@WARE_ID", rowFC.WARE_ID);
                // The quantity is negated before storage, as in AddFacture, and on a merge the
                // negated values are summed.
                cmdFactureContainer.Parameters.AddWithValue("@FACTURE_CONTAINER_WARE_QUANTITY_VC", -rowFC.FACTURE_CONTAINER_WARE_QUANTITY_VC);
                cmdFactureContainer.Parameters.AddWithValue("@FACTURE_CONTAINER_WARE_PRICE_IN", rowFC.FACTURE_CONTAINER_WARE_PRICE_IN);
                cmdFactureContainer.Parameters.AddWithValue("@FACTURE_CONTAINER_DESCRIPTION_VC", (object)rowFC.FACTURE_CONTAINER_DESCRIPTION_VC ?? DBNull.Value);
                // Each branch of the batch selects the line's id: SCOPE_IDENTITY() after the
                // INSERT, the existing line's id after the UPDATE.
                factureContainerID = int.Parse(cmdFactureContainer.ExecuteScalar().ToString());
                //insert FACTURE_CONTAINER_DESCRIPTION
                DatasetFacture.FACTURE_CONTAINER_DESCRIPTIONRow[] rowFCD = (DatasetFacture.FACTURE_CONTAINER_DESCRIPTIONRow[])factureInfo.FACTURE_CONTAINER_DESCRIPTION.Select(string.Format("FACTURE_CONTAINER_ID = {0}", oldFactureContainerID.ToString()));
                // Descriptions of every dataset row that merges into the same ware are attached to
                // that one line id.
                for (int i = 0; i < rowFCD.Length; i++)
                {
                    SqlCommand cmdFacktureContainerDescription = new SqlCommand(StoreProcedure_FactureContainerDesciption, con, transaction);
                    cmdFacktureContainerDescription.CommandType = CommandType.StoredProcedure;
                    cmdFacktureContainerDescription.Parameters.AddWithValue("@FACTURE_CONTAINER_ID", factureContainerID);
                    cmdFacktureContainerDescription.Parameters.AddWithValue("@DESCRIPTION_ID", rowFCD[i].DESCRIPTION_ID);
                    cmdFacktureContainerDescription.ExecuteNonQuery();
                }
            }

            // This command is created inside the transaction, so the damping price is committed
            // together with the lines.
            SqlCommand cmdFactureDampingPrice = new SqlCommand(sqlQueryFactureDampingPrice, con, transaction);
            cmdFactureDampingPrice.Parameters.AddWithValue("@FACTURE_DAMPING_PRICE_IN", factureInfo.FACTURE[0].FACTURE_DAMPING_PRICE_IN);
            cmdFactureDampingPrice.Parameters.AddWithValue("@FACTURE_ID", factureInfo.FACTURE[0].FACTURE_ID);
            // An exception from the damping price update is ignored here, and the method still
            // reaches Commit.
            try
            {
                cmdFactureDampingPrice.ExecuteNonQuery();
            }
            catch { }

            // Commit happens only after every line and description has been written. An exception
            // before this point leaves the facture unchanged.
            transaction.Commit();
            con.Close();

            return true;
        }

        /// <summary>
        /// Marks one facture as paid, using the database's clock for the payoff time. After this,
        /// GetFactureByTableID's unpaid query no longer returns it. An unknown id updates no rows
        /// and raises no error.
        /// </summary>
        public static void SetFacturePaidOff(int factureID)
        {
            string sqlQueryFacture = @"
                UPDATE FACTURE
                SET
                    FACTURE_PAYOFF_BL = 1,
                    FACTURE_PAYOFF_DATETIME_DT = GETDATE() 
                WHERE FACTURE_ID = @FACTURE_ID";

            SqlConnection con = new SqlConnection(ConnectionUtility.ConnectionString);
            SqlCommand cmdFacture = new SqlCommand(sqlQueryFacture, con);
            cmdFacture.Parameters.AddWithValue("@FACTURE_ID", factureID);
            con.Open();
            cmdFacture.ExecuteNonQuery();
            con.Close();
        }
    }
}
