using Microsoft.ApplicationBlocks.Data;
using System;
using System.Data;
using System.Data.SqlClient;

namespace Data
{
    /// <summary>
    /// Base of the data layer's query classes: the connection and the two calls that run SQL.
    /// </summary>
    public class MainObject
    {
        public String ConnectionString { get; set; }

        /// <summary>
        /// Set by cloud installations; log lines then start with the AccountID.
        /// </summary>
        public bool UseCloud { get; set; } = false;

        public String AccountID { get; set; }

        /// <summary>
        /// Runs a query and returns its DataSet. It returns null after logging the failure.
        /// </summary>
        protected DataSet GetFromDB(String queryString, params SqlParameter[] parameters)
        {
            try
            {
                return SqlHelper.ExecuteDataset(ConnectionString, CommandType.Text, queryString, parameters);
            }
            catch (Exception ex)
            {
                Shared.Log.Error("Error GetFromDB (" + queryString + ")!", ex);
                return null;
            }
        }

        /// <summary>
        /// Runs a statement and returns the rows it affected. It returns -1 after logging the
        /// failure.
        /// </summary>
        protected int ExecuteScalar(String queryString, params SqlParameter[] parameters)
        {
            try
            {
                return SqlHelper.ExecuteNonQuery(ConnectionString, CommandType.Text, queryString, parameters);
            }
            catch (Exception ex)
            {
                Shared.Log.Error("Error ExecuteScalar (" + queryString + ")!", ex);
                return -1;
            }
        }
    }
}
