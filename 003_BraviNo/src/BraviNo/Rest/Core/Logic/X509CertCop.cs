using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using Microsoft.FSharp.Core;

using Dependencies;

using BraviNo.Core.DataAccess;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.DataAccess;

namespace BraviNo.Rest.Core.Logic
{
    /// <summary>
    /// Provides functions for searching, creating, updating, and deleting the X509 certificate search criterias.
    /// </summary>
    public static class X509CertCop
    {
        internal static X509CertDAO CertDao => X509CertServices.X509CertDao;

        /// <summary>
        /// Finds the first certificate in the store that matches, or null.
        /// </summary>
        public static X509Certificate2 search(StoreName storeName, StoreLocation storeLocation, X509FindType findType, string findValue, bool onlyValidCertificates)
        {
            var store = new X509Store(storeName, storeLocation);
            try
            {
                store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                return store.Certificates.Find(findType, findValue, onlyValidCertificates).Cast<X509Certificate2>().FirstOrDefault();
            }
            catch (CryptographicException)
            {
                // A store that does not exist has no certificate.
                return null;
            }
            finally
            {
                store.Close();
            }
        }

        public static X509CertDTO[] getAll()
        {
            return CertDao.FetchAll().ToArray();
        }

        public static int delete(int id)
        {
            return CertDao.DeleteByID(id);
        }

        /// <summary>
        /// Upserts a X509 certificate search criteria.
        /// </summary>
        /// <param name="storeName">The X509 certificate store name.</param>
        /// <param name="storeLocation">The X509 certificate store location</param>
        /// <param name="findType">The X509 certificate find type.</param>
        /// <param name="findValue">The X509 certificate find value.</param>
        /// <param name="onlyValidCertificates">Specifies whether or not only valid certificates should be used.</param>
        /// <param name="isDefault">Specifies whether or not this X509 certificate search criteria should be automatically used.</param>
        /// <param name="ignoreCertError">Specifies whether or not to ignore X509 certificate errors.</param>
        public static int upsertX509SearchCriteria(
            StoreName storeName, StoreLocation storeLocation, X509FindType findType, string findValue, bool onlyValidCertificates, bool isDefault, bool ignoreCertError)
        {
            // A record is identified by find type, find value, store name and store location,
            // compared as enum names; the flags play no part in the match.
            var matches = CertDao.FetchBy(d => (
                string.Equals(d.FindType, findType.ToString()) &&
                string.Equals(d.FindValue, findValue) &&
                string.Equals(d.StoreName, storeName.ToString()) &&
                string.Equals(d.StoreLocation, storeLocation.ToString())
            ));
            // No match means a new criteria record is inserted, and the method returns whatever
            // the DAO's Insert returns.
            if (matches.Count() == 0)
            {
                return CertDao.Insert(new X509CertDTO()
                {
                    StoreName = storeName.ToString(),
                    StoreLocation = storeLocation.ToString(),
                    FindType = findType.ToString(),
                    FindValue = findValue,
                    OnlyValidCertificates = onlyValidCertificates,
                    IgnoreCertificateErrors = ignoreCertError,
                    UseAsDefault = isDefault,
                    // The criteria are global settings, which every request's config reads.
                    AppliesTo = BraviNo.Rest.Constants.AppConstants.AppliesToGlobal
                });
            }
            else
            {
                // If several records share the same four keys, only the first is updated and the
                // rest stay as they were.
                var existing = matches.First();

                // The key fields are rewritten with values equal to those just matched, so only
                // the three flags actually change.
                existing.FindType = findType.ToString();
                existing.FindValue = findValue;
                existing.IgnoreCertificateErrors = ignoreCertError;
                existing.UseAsDefault = isDefault;
                existing.OnlyValidCertificates = onlyValidCertificates;
                existing.StoreLocation = storeLocation.ToString();
                existing.StoreName = storeName.ToString();

                return CertDao.Update(existing);
            }
        }

    }
}
