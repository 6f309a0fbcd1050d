/*
 * Describes a server entry for a list, grouped as recent or visible through Category, with the
 * connection string used to reach it. The private UID combines the group and the name. Copy uses
 * it to merge a new list into an existing one, updating matching entries in place.
 */
using System.Collections.Generic;
namespace Devart.SqlAzureBackup.Document.Editor
{
	public sealed class ServerItem
	{
		/// <summary>
		/// Built as "R:" plus the name for recent entries and "V" plus the name for visible ones.
		/// For example, "srv" in both groups gives "R:srv" and "Vsrv", two separate keys.
		/// </summary>
		string UID;
		
		public ServerItem(string name, bool isRecent, string connectionString)
		{
			this.Name = name;
			this.Category = isRecent ? EditorStrings.RecentServers : EditorStrings.VisibleServers;
			this.IsRecent = isRecent;
			this.ConnectionString = connectionString;
			this.UID = (isRecent ? "R:" : "V") + name;
			// The suffix match is case-sensitive.
			this.IsStorage = name.EndsWith(".blob.core.windows.net");
		}
		
		public string Name { get; private set; }
		public string Category { get; private set; }
		public bool IsStorage { get; internal set; }
		public bool IsRecent { get; private set; }
		public string ConnectionString { get; private set; }
		
		public override string ToString()
		{
			return this.Name;
		}
		
		/// <summary>
		/// IsStorage and UID are not copied. This is harmless in Copy, because the target was
		/// matched on the same UID.
		/// </summary>
		public void CopyTo(ServerItem item)
		{
			item.Name = this.Name;
			item.Category = this.Category;
			item.IsRecent = this.IsRecent;
			item.ConnectionString = this.ConnectionString;
		}
		
		/// <summary>
		/// Works like DatabaseItem.Copy, but duplicate UIDs are tolerated. Because the backward
		/// walk skips keys already added, the last duplicate in destination is the one kept for
		/// updating. The insert index is also clamped to the current count.
		/// </summary>
		public static void Copy(IList<ServerItem> source, IList<ServerItem> destination)
		{
			HashSet<string> sources = new HashSet<string>();
			for (int i = 0; i < source.Count; i++)
			{
				if (!sources.Contains(source[i].UID))
					sources.Add(source[i].UID);
			}

			Dictionary<string, ServerItem> destinations = new Dictionary<string, ServerItem>();
			for (int i = destination.Count - 1; i >= 0; i--)
			{
				if (!destinations.ContainsKey(destination[i].UID))
					destinations.Add(destination[i].UID, destination[i]);
				if (!sources.Contains(destination[i].UID))
					destination.RemoveAt(i);
			}

			for (int i = 0; i < source.Count; i++)
			{
				ServerItem item = source[i];
				ServerItem d;
				destinations.TryGetValue(item.UID, out d);
				if (d != null)
					item.CopyTo(d);
				else
					destination.Insert(i < destination.Count ? i : destination.Count, item);
			}
		}

		
	}
}
