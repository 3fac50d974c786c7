/*
 * Turns a KeePass 2 XML export into a flat list of Connection entries. Import finds the root
 * group, and ImportGroup walks it depth-first. For each group it adds the group's password entries
 * first, then each child group as a Group entry followed by everything under that child, passing
 * down a path built from the group names. Only the requested fields among user name, password, URL
 * and notes are copied, while the name, group path and UUID are always set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Synchronizers;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business.Importers
{
    /// <summary>
    /// Reads a KeePass 2 XML export: each group below the root group becomes a Group entry, and each
    /// password entry an entry of the chosen type, with its UUID as the outside ID.
    /// </summary>
    public class KeePassXmlImporter
    {
        readonly ISynchronizerExecutionContext context;

        public KeePassXmlImporter(ISynchronizerExecutionContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// A file that can't be read throws, or with returnNullOnError is logged and gives null.
        /// </summary>
        public List<Connection> Import(string fileName, ConnectionType entryType, SyncField[] fieldsToSynchronize, bool returnNullOnError)
        {
            try
            {
                // Expects the layout root > Root > Group. The name of the document's own root
                // element is not checked, and a missing Root or Group throws.
                var rootGroup = XDocument.Load(fileName).Root?.Element("Root")?.Element("Group")
                    ?? throw new InvalidDataException($"{fileName} is not a KeePass XML export");
                var connections = new List<Connection>();
                // Entries of the root group get an empty path, so they sit at the top level. The
                // root group itself produces no entry.
                ImportGroup(rootGroup, string.Empty, entryType, fieldsToSynchronize.Select(f => f.Name).ToArray(), connections);
                return connections;
            }
            catch (Exception ex) when (returnNullOnError)
            {
                // When returnNullOnError is false, the filter does not match and the exception
                // reaches the caller without being logged.
                context.LogSilentError(ex);
                return null;
            }
        }

        void ImportGroup(XElement group, string path, ConnectionType entryType, SyncFieldName[] fields, List<Connection> connections)
        {
            foreach (var entry in group.Elements("Entry"))
            {
                var connection = context.CreateConnectionInstance(entryType);
                connection.Name = GetString(entry, "Title");
                connection.Group = path;
                // SyncID is null for an entry that has no UUID element.
                connection.SyncID = entry.Element("UUID")?.Value;
                // Fields that are not selected keep whatever values CreateConnectionInstance gave
                // them.
                if (fields.Contains(SyncFieldName.Username))
                {
                    connection.HostUserName = GetString(entry, "UserName");
                }
                if (fields.Contains(SyncFieldName.Password))
                {
                    connection.HostPassword = GetString(entry, "Password");
                }
                if (fields.Contains(SyncFieldName.Url))
                {
                    connection.Url = GetString(entry, "URL");
                }
                if (fields.Contains(SyncFieldName.Description))
                {
                    connection.Description = GetString(entry, "Notes");
                }
                connections.Add(connection);
            }

            foreach (var child in group.Elements("Group"))
            {
                var connection = context.CreateConnectionInstance(ConnectionType.Group);
                connection.Name = child.Element("Name")?.Value;
                connection.Group = path;
                connection.SyncID = child.Element("UUID")?.Value;
                // The group entry is added before its contents, so in the list each group precedes
                // the entries below it.
                connections.Add(connection);
                // The child's path is the parent's path combined with the child's name through
                // FileUtils.Combine.
                ImportGroup(child, FileUtils.Combine(path, connection.Name), entryType, fields, connections);
            }
        }

        static string GetString(XElement entry, string key)
        {
            // Returns the Value of the first String element whose Key matches exactly, or null
            // when there is none.
            return entry.Elements("String").FirstOrDefault(s => s.Element("Key")?.Value == key)?.Element("Value")?.Value;
        }
    }
}
