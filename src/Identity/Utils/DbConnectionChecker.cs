/*
 * Tests whether a database accepts the given credentials by opening one unpooled connection
 * through the ADO.NET provider factory registered under providerName. It returns true once the
 * connection opens, and false only when the failure maps to a StorageAuthenticationException. Any
 * other error propagates, including one from the factory lookup or CreateConnection, which run
 * before the try block.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Briraria.Platform.Storage.Exceptions;

namespace Briraria.Platform.Identity.Utils
{
    public static class DbConnectionChecker
    {
        public static async Task<bool> CanConnectAsync(string providerName, string connStr, string login, string password, CancellationToken cancellationToken = default)
            {
            var dbProviderFactory = DbProviderFactories.GetFactory(providerName);
            using var dbConnection = dbProviderFactory.CreateConnection();

            try
            {
                var connStrBuilder = dbProviderFactory.CreateConnectionStringBuilder();
                connStrBuilder.ConnectionString = connStr;
                // With a login, explicit User ID and Password override the connection string.
                // Without one, other providers get Integrated Security and
                // Oracle.EntityFrameworkCore gets User ID "/"; setting a null value removes the
                // key.
                if (!string.IsNullOrEmpty(login))
                {
                    connStrBuilder["User ID"] = login;
                    connStrBuilder["Password"] = password;
                }
                else
                {
                    if (providerName != "Oracle.EntityFrameworkCore")
                        connStrBuilder["Integrated Security"] = "true";

                    if (providerName == "Oracle.EntityFrameworkCore")
                        connStrBuilder["User ID"] = "/";
                    else
                        connStrBuilder["User ID"] = null;

                    connStrBuilder["Password"] = null;
                }

                // Pooling is turned off so the check neither takes nor leaves a pooled connection
                // for these credentials.
                connStrBuilder["Pooling"] = "false";
                dbConnection.ConnectionString = connStrBuilder.ConnectionString;
                await dbConnection.OpenAsync(cancellationToken);
                return true;
            }
            catch (Exception ex) when (ex.AsStorageException() is StorageAuthenticationException)
            {
                return false;
            }
        }
    }
}
