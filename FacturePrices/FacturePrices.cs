/*
 * Holds an invoice's price breakdown and produces it in one of two ways: by reading stored totals
 * from the FACTURE table, or by computing them in memory from a facture row, its container rows
 * and their description rows. The static controller's settings are shared by every method.
 * ConnectionString feeds each database call, IsAccounting decides whether the extra payment
 * counts, and the three rounding settings drive the final adjustment, so all of them must be set
 * before use. Each Set method runs one stored procedure for a facture id. The in-memory path sums
 * line prices, then applies service tax, delivery, discount and tax in that order, and adds a
 * rounding adjustment last.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace FacturePrices
{
    /// <summary>
    /// Result holder whose nine amounts are set once through the constructor and exposed only
    /// through getters, so a breakdown cannot change after it is built.
    /// </summary>
    public class FacturePrices
    {

        private int wareTotalPrice;
        private int descriptionTotalPrice;
        private int extraPaymentPrice;
        private int serviceTaxPrice;
        private int deliveryPaymentPrice;
        private int discountPrice;
        private int taxPrice;
        private int factureTotalPrice;
        private int factureRoundedAmount;

        public int WareTotalPrice
        {
            get { return wareTotalPrice; }
        }

        public int DescriptionTotalPrice
        {
            get { return descriptionTotalPrice; }
        }

        public int ExtraPaymentPrice
        {
            get { return extraPaymentPrice; }
        }

        public int ServiceTaxPrice
        {
            get { return serviceTaxPrice; }
        }

        public int DeliveryPaymentPrice
        {
            get { return deliveryPaymentPrice; }
        }

        public int DiscountPrice
        {
            get { return discountPrice; }
        }

        public int TaxPrice
        {
            get { return taxPrice; }
        }

        public int FactureTotalPrice
        {
            get { return factureTotalPrice; }
        }

        /// <summary>
        /// The adjustment added by rounding, already included in FactureTotalPrice; it is negative
        /// when the total was rounded down and 0 when rounding is off.
        /// </summary>
        public int FactureRoundAmount {
            get { return factureRoundedAmount; }
        }
        
        /// <summary>
        /// All nine parameters are int, so arguments passed in the wrong order still compile;
        /// callers here pass them in declaration order, with the rounding amount last.
        /// </summary>
        public FacturePrices(int wareTotalPrice, int descriptionTotalPrice, int extraPaymentPrice,
                             int serviceTaxPrice, int deliveryPaymentPrice, int discountPrice, 
                             int taxPrice, int factureTotalPrice, int factureRoundAmount) {
            this.wareTotalPrice = wareTotalPrice;
            this.descriptionTotalPrice = descriptionTotalPrice;
            this.extraPaymentPrice = extraPaymentPrice;
            this.serviceTaxPrice = serviceTaxPrice;
            this.deliveryPaymentPrice = deliveryPaymentPrice;
            this.discountPrice = discountPrice;
            this.taxPrice = taxPrice;
            this.factureTotalPrice = factureTotalPrice;
            this.factureRoundedAmount = factureRoundAmount;
        }
    }

    /// <summary>
    /// Static, so the settings below are process-wide and shared by every caller; changing one
    /// affects all later calculations and database calls.
    /// </summary>
    public static class FacturePricesControler {

        /// <summary>
        /// When true, the row-based GetFacturePrices leaves the extra payment out of the subtotal
        /// and reports it as 0.
        /// </summary>
        public static bool IsAccounting {
            get;
            set;
        }

        public static string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// Rounding is applied only when this is true and RoundFacturePriceTo is not 1.
        /// </summary>
        public static bool RoundFacturePrice
        {
            get;
            set;
        }

        /// <summary>
        /// The step to round the total to, for example 100; it is used as a divisor, so it must be
        /// non-zero when rounding is on.
        /// </summary>
        public static int RoundFacturePriceTo
        {
            get;
            set;
        }

        /// <summary>
        /// 0 rounds to the nearest step; for positive totals that are not a multiple, -1 moves to
        /// the step below and 1 to the step above; any other value leaves the total unchanged.
        /// </summary>
        public static int RoundFacturePriceType
        {
            get;
            set;
        }

        /// <summary>
        /// Runs UPDATE_FACTURE_ROW_PRICE for one facture on a new connection, which the finally
        /// block closes even on failure. A failure is rethrown as a plain Exception carrying only
        /// the original message, so callers cannot catch SqlException here.
        /// </summary>
        public static void SetFacturePrice(int factureId)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "UPDATE_FACTURE_ROW_PRICE";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection = new SqlConnection(ConnectionString);
            cmd.Parameters.AddWithValue("@factureId", factureId);

            try
            {
                // A freshly created connection is closed, so this opens it.
                if (cmd.Connection.State != ConnectionState.Open)
                {
                    cmd.Connection.Open();
                }

                cmd.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        public static void SetFactureBasePriceInfo(int factureId)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "FacturePrices01SetFactureBasePriceInfo";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection = new SqlConnection(ConnectionString);
            cmd.Parameters.AddWithValue("@FactureId", factureId);

            try
            {
                if (cmd.Connection.State != ConnectionState.Open)
                {
                    cmd.Connection.Open();
                }

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        public static void SetFactureServiceTaxInfo(int factureId)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "FacturePrices02SetFactureServiceTaxInfo";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection = new SqlConnection(ConnectionString);
            cmd.Parameters.AddWithValue("@FactureId", factureId);

            try
            {
                if (cmd.Connection.State != ConnectionState.Open)
                {
                    cmd.Connection.Open();
                }

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        public static void SetFactureDiscountInfo(int factureId)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "FacturePrices03SetFactureDiscountInfo";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection = new SqlConnection(ConnectionString);
            cmd.Parameters.AddWithValue("@FactureId", factureId);

            try
            {
                if (cmd.Connection.State != ConnectionState.Open)
                {
                    cmd.Connection.Open();
                }

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        public static void SetFactureTaxInfo(int factureId)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "FacturePrices04SetFactureTaxInfo";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection = new SqlConnection(ConnectionString);
            cmd.Parameters.AddWithValue("@FactureId", factureId);

            try
            {
                if (cmd.Connection.State != ConnectionState.Open)
                {
                    cmd.Connection.Open();
                }

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        public static void SetFactureRoundPriceInfo(int factureId)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.CommandText = "FacturePrices05SetFactureRoundPriceInfo";
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.Connection = new SqlConnection(ConnectionString);
            cmd.Parameters.AddWithValue("@FactureId", factureId);

            try
            {
                if (cmd.Connection.State != ConnectionState.Open)
                {
                    cmd.Connection.Open();
                }

                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            finally
            {
                cmd.Connection.Close();
            }
        }

        /// <summary>
        /// Reads the stored breakdown columns for the facture instead of computing them; returns
        /// null when no FACTURE row has that id.
        /// </summary>
        public static FacturePrices GetFacturePrices(int factureId)
        {
            return getStandardFacturePrices(factureId);
        }

        /// <summary>
        /// Computes the breakdown in memory from already loaded rows and returns null for a null
        /// facture row. Only container rows whose FACTURE_ID matches are used, so the arrays may
        /// hold rows of other factures.
        /// </summary>
        public static FacturePrices GetFacturePrices(DataRow facureRow,
                                                    DataRow[] factureContainer,
                                                    DataRow[] factureContainerDescription)
        {

            if (facureRow == null) return null;
    
            int wareTotalPrice = 0;
            int descriptionTotalPrice = 0;

            int factureId = (int)facureRow["FACTURE_ID"];
            // Percentages and the fixed discount default to 0 when NULL; FACTURE_ID itself is cast
            // without a NULL check.
            int factureServiceTax = facureRow["FACTURE_SERVICE_TAX_IN"] != DBNull.Value ? (int)facureRow["FACTURE_SERVICE_TAX_IN"] : 0;
            int factureDiscount = facureRow["FACTURE_DAMPING_IN"] != DBNull.Value ? (int)facureRow["FACTURE_DAMPING_IN"] : 0;
            int factureDiscountPrice = facureRow["FACTURE_DAMPING_PRICE_IN"] != DBNull.Value ? (int)facureRow["FACTURE_DAMPING_PRICE_IN"] : 0;
            int factureTax = facureRow["FACTURE_TAX_IN"] != DBNull.Value ? (int)facureRow["FACTURE_TAX_IN"] : 0;
            
            for (int i = 0; i < factureContainer.Length; i++)
            {

                if ((int)factureContainer[i]["FACTURE_ID"] != factureId) continue;

                float wareQTY;
                try
                {
                    // The quantity is stored as text and parsed with the current culture. A NULL
                    // cell becomes an empty string and, like any unparseable value, yields
                    // quantity 0, so the line adds nothing.
                    wareQTY = float.Parse(factureContainer[i]["FACTURE_CONTAINER_WARE_QUANTITY_VC"].ToString());
                }
                catch
                {
                    wareQTY = 0;
                }

                try
                {
                    // The float product is truncated per line: 1.5 x 333 = 499.5 adds 499. If the
                    // price cell is not an int, the cast throws and the line is skipped.
                    wareTotalPrice = wareTotalPrice + ((int)(wareQTY * (int)factureContainer[i]["FACTURE_CONTAINER_WARE_PRICE_IN"]));
                }
                catch { }

                int factureContaineId = (int)factureContainer[i]["FACTURE_CONTAINER_ID"];
                // Descriptions attach to a container row by FACTURE_CONTAINER_ID and are
                // multiplied by that line's quantity; quantity 2 with description price 150 adds
                // 300.
                for (int j = 0; j < factureContainerDescription.Length; j++)
                {
                    if ((int)factureContainerDescription[j]["FACTURE_CONTAINER_ID"] != factureContaineId) continue;

                    try
                    {
                        descriptionTotalPrice = descriptionTotalPrice + ((int)(wareQTY * (int)factureContainerDescription[j]["DESCRIPTION_PRICE_IN"]));
                    }
                    catch { }

                }
            }
            
            int extraPayment = 0;
            if (!IsAccounting )
            {
                extraPayment = facureRow["FACTURE_EXTRA_PAYMENT_IN"] != DBNull.Value ? (int)facureRow["FACTURE_EXTRA_PAYMENT_IN"] : 0;
            }

            int subtotalPrice = wareTotalPrice + descriptionTotalPrice + extraPayment;

            // Integer division truncates each percentage step. Example: a subtotal of 10000 with
            // 10% service tax gives 1000, and a delivery of 500 makes the base 11500.
            int serviceTaxPrice = (subtotalPrice * factureServiceTax) / 100;
            int deliveryPrice = facureRow["FACTURE_DELIVERY_PAYMENT_IN"] != DBNull.Value ? (int)facureRow["FACTURE_DELIVERY_PAYMENT_IN"] : 0;

            // A non-zero discount percentage takes precedence over the fixed discount price and
            // applies to subtotal plus service tax plus delivery; continuing the example, 5% of
            // 11500 is 575.
            int dampingPrice = factureDiscount != 0 ? ((subtotalPrice + serviceTaxPrice + deliveryPrice) * factureDiscount) / 100 : factureDiscountPrice;
            // Tax is charged after the discount: (11500 - 575) x 9% = 98325 / 100 = 983, giving a
            // real total of 11908.
            int taxPrice = ((subtotalPrice + serviceTaxPrice + deliveryPrice - dampingPrice) * factureTax) / 100;
            int factureTotalPriceReal = subtotalPrice + serviceTaxPrice + deliveryPrice - dampingPrice + taxPrice;

            // With rounding to 100 and type 0, the total 11908 becomes 11900, so roundAmount is -8
            // and the returned total includes it.
            int roundAmount = getRoundAmount(factureTotalPriceReal);

            int factureTotalPrice = factureTotalPriceReal + roundAmount;

            return new FacturePrices(wareTotalPrice, descriptionTotalPrice, extraPayment, 
                                    serviceTaxPrice, deliveryPrice, dampingPrice, taxPrice, factureTotalPrice, roundAmount);
        }

        /// <summary>
        /// Returns the amount to add to the real total to reach the rounded total, not the rounded
        /// total itself; it returns 0 when rounding is off or the step is 1.
        /// </summary>
        private static int getRoundAmount(int factureTotalPriceReal) {

            if (!RoundFacturePrice || RoundFacturePriceTo == 1) return 0;

            int factureTotalPrice = 0;
            switch (RoundFacturePriceType)
            {
                case 0:
                    // Math.Round uses banker's rounding here, so an exact half goes to the even
                    // step: 1250 to 100 gives 12.5, which rounds to 12, so 1200.
                    factureTotalPrice = (int)Math.Round(((double)factureTotalPriceReal / (double)RoundFacturePriceTo), 0) * RoundFacturePriceTo;
                    break;
                case -1:
                    // Exact multiples are kept as they are, so the adjustment is 0.
                    if (factureTotalPriceReal % RoundFacturePriceTo != 0)
                    {
                        // Shifting down by half a step before rounding pushes toward the lower
                        // step: 1234 to 100 gives (1234 - 50) / 100 = 11.84, which rounds to 12,
                        // so 1200 and an adjustment of -34. Half the step uses integer division,
                        // so an odd step loses its remainder.
                        factureTotalPrice = (int)Math.Round(((double)factureTotalPriceReal - (RoundFacturePriceTo / 2)) / RoundFacturePriceTo, 0) * RoundFacturePriceTo;
                    }
                    else {
                        factureTotalPrice = factureTotalPriceReal;
                    }
                    break;
                case 1:
                    if (factureTotalPriceReal % RoundFacturePriceTo != 0)
                    {
                        // Shifting up by half a step pushes toward the higher step: 1234 gives
                        // (1234 + 50) / 100 = 12.84, which rounds to 13, so 1300 and an adjustment
                        // of +66.
                        factureTotalPrice = (int)Math.Round(((double)factureTotalPriceReal + (RoundFacturePriceTo / 2)) / RoundFacturePriceTo, 0) * RoundFacturePriceTo;
                    }
                    else {
                        factureTotalPrice = factureTotalPriceReal;
                    }
                    break;
                default:
                    factureTotalPrice = factureTotalPriceReal; 
                    break;
            }
            return factureTotalPrice - factureTotalPriceReal;
        }

        private static FacturePrices getStandardFacturePrices(int factureId) { 
            
            string sql = @"SELECT       
                                       f.FACTURE_WARE_TOTAL_PRICE_IN,
                                       f.FACTURE_DESCRIPTIION_TOTAL_PRICE_IN,       
                                       f.FACTURE_EXTRA_PAYMENT_IN,
                                       f.FACTURE_SERVICE_TAX_PRICE_IN,
                                       f.FACTURE_DELIVERY_PAYMENT_IN,
                                       f.FACTURE_DAMPING_PRICE_IN, 
                                       f.FACTURE_TAX_PRICE_IN,
                                       f.FACTURE_TOTAL_PRICE_IN,
                                       f.FACTURE_PRICE_ROUND_AMOUNT_IN
                                FROM   FACTURE f
                                WHERE f.FACTURE_ID = @factureId
                                ";
            // The adapter fills through the connection opened below and leaves it open, which is
            // why the finally block closes it.
            SqlCommand cmd = new SqlCommand(sql, new SqlConnection(ConnectionString));
            cmd.Parameters.AddWithValue("@factureId", factureId);
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            DataTable dt = new DataTable();

            try
            {
                if (cmd.Connection.State != ConnectionState.Open)
                {
                    cmd.Connection.Open();
                }

                adapter.Fill(dt);

            }
            catch (Exception ex)
            {
                // Rethrown as a plain Exception with only the message, matching the Set methods.
                throw new Exception(ex.Message);
            }
            finally
            {
                cmd.Connection.Close();
            }
            
            if (dt.Rows.Count == 0){
                return null;
            }
            
            // The extra and delivery payments may be NULL and then count as 0, as in the in-memory
            // breakdown; the other columns are cast straight to int.
            return new FacturePrices((int)dt.Rows[0]["FACTURE_WARE_TOTAL_PRICE_IN"],
                                     (int)dt.Rows[0]["FACTURE_DESCRIPTIION_TOTAL_PRICE_IN"],
                                     dt.Rows[0]["FACTURE_EXTRA_PAYMENT_IN"] != DBNull.Value ? (int)dt.Rows[0]["FACTURE_EXTRA_PAYMENT_IN"] : 0,
                                     (int)dt.Rows[0]["FACTURE_SERVICE_TAX_PRICE_IN"],
                                     dt.Rows[0]["FACTURE_DELIVERY_PAYMENT_IN"] != DBNull.Value ? (int)dt.Rows[0]["FACTURE_DELIVERY_PAYMENT_IN"] : 0,
                                     (int)dt.Rows[0]["FACTURE_DAMPING_PRICE_IN"],
                                     (int)dt.Rows[0]["FACTURE_TAX_PRICE_IN"],
                                     (int)dt.Rows[0]["FACTURE_TOTAL_PRICE_IN"],
                                     (int)dt.Rows[0]["FACTURE_PRICE_ROUND_AMOUNT_IN"]);
        }
    }
}
