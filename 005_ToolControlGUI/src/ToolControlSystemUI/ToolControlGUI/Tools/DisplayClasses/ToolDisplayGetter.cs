/*
 * Loads tool displays from the database by wrapping WcfToolDisplayGetter. Each query runs on that
 * getter, and each returned WcfToolDisplay is turned into a typed ToolDisplay through
 * ToolDisplayFactory. One ToolDisplayCache is shared by all queries. It is either passed in or
 * built lazily from the connection current at first use, and it also supplies the status types the
 * inner getter needs. RefreshDbConnection swaps the connection. One overload opens its own
 * connection for a single call and then puts the old one back.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControl.Database;
using ToolControl.Database.DisplayClasses;
using ToolControl.Database.Getters;
using ToolControl.Database.Update;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public class ToolDisplayGetter : IGetter<ToolDisplay>, IGetter<ToolDisplay, int>
    {
        readonly IUserDefinedFieldCacheProvider mUserDefinedFieldCache;
        /// <summary>
        /// Not readonly, because RefreshDbConnection and the connection-string overload of Get
        /// replace it.
        /// </summary>
        DbConnection mDbConnection;
        /// <summary>
        /// Stays null until it is passed in or first needed; see GetInfoCache.
        /// </summary>
        ToolDisplayCache mInfoCache;

        public ToolDisplayGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider userDefinedFieldCache)
        {
            mDbConnection = dbConnection;
            mUserDefinedFieldCache = userDefinedFieldCache;
        }
        /// <summary>
        /// Reuses a cache already built elsewhere, so the first query does not build another one.
        /// </summary>
        public ToolDisplayGetter(DbConnection dbConnection, ToolDisplayCache cache, IUserDefinedFieldCacheProvider userDefinedFieldCache) : this(dbConnection, userDefinedFieldCache)
        {
            mInfoCache = cache;
        }

        /// <summary>
        /// Only later queries use the new connection; an already built cache is not rebuilt.
        /// </summary>
        public void RefreshDbConnection(DbConnection newConnection)
        {
            mDbConnection = newConnection;
        }

        /// <summary>
        /// Builds the cache at most once per instance, using mDbConnection as it stands at that
        /// moment.
        /// </summary>
        private ToolDisplayCache GetInfoCache()
        {
            if (mInfoCache == null)
            {
                mInfoCache = new ToolDisplayCache(mDbConnection, mUserDefinedFieldCache);
            }
            return mInfoCache;
        }

        /// <summary>
        /// Returns null when the inner getter finds nothing; see the single-item Get.
        /// </summary>
        public ToolDisplay GetByPrimaryKey(int key)
        {
            return Get(getter => getter.GetByPrimaryKey(key));
        }

        /// <summary>
        /// The cache is given a loader that fetches one display per id through GetByPrimaryKey, so
        /// each load runs a separate query on the current connection.
        /// </summary>
        public DbCache<ToolDisplay, int> GetPrimaryKeyCache()
        {
            return new DbCache<ToolDisplay, int>(id => GetByPrimaryKey(id));
        }

        public List<ToolDisplay> FilterByPrimaryKeys(IEnumerable<int> keys)
        {
            return Get(getter => getter.FilterByPrimaryKeys(keys)).ToList();
        }

        public List<ToolDisplay> GetAll()
        {
            return Get(getter => getter.GetAll()).ToList();
        }

        /// <summary>
        /// An out parameter cannot be captured by a lambda. The count is therefore written into a
        /// local inside the lambda and copied out after ToList has run the query.
        /// </summary>
        public List<ToolDisplay> GetAll(int offset, int limit, out int count)
        {
            var countOfAll = 0;
            var result = Get(getter => getter.GetAll(offset, limit, out countOfAll)).ToList();
            count = countOfAll;
            return result;
        }

        /// <summary>
        /// Opens its own connection from the connection string for this call only.
        /// </summary>
        public IEnumerable<ToolDisplay> FilterByPrimaryKeys(DbConnectionStringBuilder dbConnectionString,
                                                            IEnumerable<int> keys)
        {
            return Get(dbConnectionString, getter => getter.FilterByPrimaryKeys(keys.Cast<int>()));
        }

        public ToolDisplay GetByToolIdAndLocationId(int toolId, int locId, bool includeDeactivated = false)
        {
            return Get(getter => getter.GetByToolIdAndLocationId(toolId, locId, includeDeactivated));
        }

        public List<ToolDisplay> FilterByMasterToolIdAndLocationId(int masterToolId, int locId,
            bool includeDeactivated = false)
        {
            return Get(getter => getter.FilterByMasterToolIdAndLocationId(masterToolId, locId, includeDeactivated)).ToList();
        }

        public List<ToolDisplay> FilterByDrawerNumber(int drawerNumber)
        {
            return Get(getter => getter.FilterByDrawerNumber(drawerNumber)).ToList();
        }

        public List<ToolDisplay> FilterByLocationId(int locId, bool includeDeactivated = false)
        {
            return Get(getter => getter.FilterByLocationId(locId, includeDeactivated)).ToList();
        }

        public List<ToolDisplay> FilterByIssuedToEmployeeAndLocationId(int employeeId, int locationId)
        {
            return Get(getter => getter.FilterByIssuedToEmployeeAndLocationId(employeeId, locationId)).ToList();
        }

        public List<ToolDisplay> FilterByActiveNotAssignedToCompartment()
        {
            return Get(getter => getter.FilterByActiveNotAssignedToCompartment()).ToList();
        }

        /// <summary>
        /// Adapts a single-row query to the list form. A found row becomes a one-item list and null
        /// becomes an empty list, so FirstOrDefault yields either the display or null.
        /// </summary>
        private ToolDisplay Get(Func<WcfToolDisplayGetter, WcfToolDisplay> getItem)
        {
            return Get(getter =>
                {
                    var toolDisplay = getItem(getter);
                    return toolDisplay == null ? new List<WcfToolDisplay>() : new List<WcfToolDisplay> { toolDisplay };
                }).FirstOrDefault();
        }

        /// <summary>
        /// The inner query runs immediately, but conversion through the factory is deferred until
        /// the caller enumerates. The public methods call ToList so that conversion happens right
        /// away. The inner getter receives its own copy of the cache's status type list.
        /// </summary>
        private IEnumerable<ToolDisplay> Get(Func<WcfToolDisplayGetter, List<WcfToolDisplay>> getItems)
        {
            var toolDisplayCache = GetInfoCache();
            var getter = new WcfToolDisplayGetter(mDbConnection, mUserDefinedFieldCache,
                toolDisplayCache.StatusTypes.ToList());
            return getItems(getter).Select(i => ToolDisplayFactory.CreateToolDisplay(i, toolDisplayCache));
        }

        /// <summary>
        /// ToList inside the try forces every conversion while the temporary connection is in
        /// place. Returning the lazy sequence instead would convert after the finally had restored
        /// the old connection and the using had closed this one. The previous connection is
        /// restored even if the query throws.
        /// </summary>
        private IEnumerable<ToolDisplay> Get(DbConnectionStringBuilder dbConnectionString, Func<WcfToolDisplayGetter, List<WcfToolDisplay>> getItems)
        {
            using (var connection = DalFactory.GetDbConnection(dbConnectionString))
            {
                connection.Open();
                var previousConnection = mDbConnection;
                RefreshDbConnection(connection);
                try
                {
                    return Get(getter => getItems(getter)).ToList();
                }
                finally
                {
                    RefreshDbConnection(previousConnection);
                }
            }
        }

    }
}
