/*
 * Reads and upserts application settings rows through one shared DAO, with key and AppliesTo scope
 * together identifying a row. Unlike RequestSettingsCop, keys are stored exactly as passed, with
 * no "Req." prefix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Core.Config;

namespace BraviNo.Rest.Core.Logic
{
    public static class SettingsCop
    {
        internal static SettingsDAO settingsDao = new SettingsDAO(AppConfig.connectionString);

        /// <summary>
        /// The global rows, one per key: those the settings grid shows and saves back.
        /// </summary>
        public static IEnumerable<SettingsDTO> getCurrentSettings()
        {
            return settingsDao.FetchBy(d => d.AppliesTo == BraviNo.Rest.Constants.AppConstants.AppliesToGlobal);
        }

        public static SettingsDTO getSetting(string keyName, string appliesTo)
        {
            // Returns null when no row has both the key and the scope.
            return settingsDao.FetchBy(d =>
                string.Equals(d.ItemKey, keyName) &&
                string.Equals(d.AppliesTo, appliesTo)).FirstOrDefault();
        }

        public static int upsertReqSetting(string keyName, string value, string appliesTo)
        {
            var matches = settingsDao.FetchBy(d =>
                string.Equals(d.ItemKey, keyName) &&
                string.Equals(d.AppliesTo, appliesTo));

            // With no match a new row is inserted. Otherwise only the first row with that key and
            // scope gets the new value, and any duplicates are left as they are. The DAO's Insert
            // or Update result is returned unchanged.
            if (matches.Count() == 0)
            {
                return settingsDao.Insert(new SettingsDTO
                {
                    ItemKey = keyName,
                    ItemValue = value,
                    AppliesTo = appliesTo
                });
            }
            else
            {
                var ent = matches.First();
                ent.ItemValue = value;
                return settingsDao.Update(ent);
            }
        }
    }
}
