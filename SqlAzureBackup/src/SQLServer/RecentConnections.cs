/*
 * Keeps lists of recent connection strings, one per option-set name, in option sets held by
 * IOptionManager. CreateOptionSet builds the empty store for one list. GetList copies a list's
 * items into an array. Add stores a new string with its password encrypted, first dropping every
 * stored entry for the same data source. The three name constants select a list, and AzureHost is
 * the host suffix that callers use to recognise Azure servers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Devart.Common;
using Devart.AppCore;
using Devart.AppCore.Contracts;
using Devart.SqlAzureBackup.Document.Editor;

namespace Devart.SQLServer
{
    internal static class RecentConnections
    {
        internal static readonly string AzureConnectionsMRU = "AzureConnectionsMRU";
        internal static readonly string SqlServerConnectionsMRU = "SqlServerConnectionsMRU";
        internal static readonly string StorageConnectionsMRU = "StorageConnectionsMRU";
        internal static readonly string AzureHost = ".database.windows.net";

        internal static OptionSet CreateOptionSet()
        {
            return new ItemRing(20, typeof(string), null);
        }

        internal static IList<string> GetList(IServiceProvider sp, string optionSet)
        {
            if (sp == null)
                throw new ArgumentNullException("sp");

            IOptionManager om = ServiceProviderExtensions.GetService<IOptionManager>(sp);
            // The named option set must already be registered as an ItemRing, since the as cast
            // gives null for anything else.
            ItemRing remoteConnections = om.GetOptionSet(optionSet, false) as ItemRing;

            int count = remoteConnections.ItemCount;
            string[] array = new string[count];
            for (int i = 0; i < count; i++)
            {
                array[i] = remoteConnections.GetItem<string>(i);
            }
            return array;
        }

        internal static void Add(IServiceProvider sp, string optionSet, string connectionString)
        {
            IOptionManager om = ServiceProviderExtensions.GetService<IOptionManager>(sp);
            ItemRing remoteConnections = om.GetOptionSet(optionSet, false) as ItemRing;
            // Any failure here, such as an unparsable connectionString, ends the call silently
            // without saving.
            try
            {
                SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder(connectionString);
                // Passwords are stored encrypted; AzureConnectionPage.ReloadRecentServers decrypts
                // them when reading the list back.
                sb.Password = StringCipher.Encrypt(sb.Password);
                sb.Remove("Application Name");
                sb.Remove("Pooling");
                connectionString = sb.ToString();
                string dataSource = sb.DataSource;
                // Walks backwards so that RemoveAt does not shift indexes still to be visited.
                // Entries are matched on data source, ignoring case, so each server keeps one
                // entry: adding a string for Srv.database.windows.net drops an older one for
                // srv.database.windows.net.
                for (int i = remoteConnections.ItemCount - 1; i >= 0; i--)
                {
                    string existingConnStrTemp = remoteConnections.GetItem<string>(i);
                    // A stored string that no longer parses is dropped along with the duplicates.
                    try
                    {
                        sb = new SqlConnectionStringBuilder(existingConnStrTemp);
                        if (String.Equals(sb.DataSource, dataSource, StringComparison.OrdinalIgnoreCase))
                            remoteConnections.RemoveAt(i);
                    }
                    catch
                    {
                        // bad connection strings are removed
                        remoteConnections.RemoveAt(i);
                    }
                }
                // The new string is pushed only after the duplicates are gone, and then the list
                // is persisted.
                remoteConnections.PushItem(connectionString);
                om.SaveOptions(optionSet);
            }
            catch { }
            // ignore invalid connection strings
        }


    }
}
