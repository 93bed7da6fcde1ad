/*
 * Wraps one stored Windows account for a list row, copying its fields from the DTO once. Only
 * UseAsDefault raises change notifications. A subscription on it saves the account whenever the
 * flag really changes, and Dto records the last saved flag.
 */
using ReactiveUI;
using System;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;

namespace BraviNo.Rest.ViewModels
{
    public class WindowsAccountViewModel : ReactiveUI.ReactiveObject
    {
        private bool _UseAsDefault;

        /// <summary>
        /// dto must not be null; after this copy, only UseAsDefault is written back to it.
        /// </summary>
        public WindowsAccountViewModel(WindowsAuthDTO dto)
        {
            this.AppliesTo = dto.AppliesTo;
            this.Domain = dto.Domain;
            this.Password = dto.Password;
            this.Scope = dto.Scope;
            this.UseAsDefault = dto.UseAsDefault;
            this.UseDefaultCredentials = dto.UseDefaultCredentials;
            this.Username = dto.Username;
            this.Dto = dto;

            // WhenAny fires once at once with the current value. Comparing with Dto skips that
            // initial save; Dto keeps the saved flag, so toggling back is saved too. The stored
            // password is decrypted, as upsertAccount encrypts it again.
            this.WhenAny(x => x.UseAsDefault, x => x.Value).Subscribe((useAsDefault) =>
                {
                    if (useAsDefault != Dto.UseAsDefault)
                    {
                        // The other fields are those copied from the DTO at construction, so the
                        // save repeats them unchanged apart from the flag.
                        WindowsAuthCop.upsertAccount(this.Domain, this.Username, BraviNo.FS.BraviNoHost.Common.StringEncryptionOps.encryptor.Decrypt(this.Password), this.UseDefaultCredentials, useAsDefault, this.Scope, this.AppliesTo);
                        Dto.UseAsDefault = useAsDefault;
                    }
                });
        }

        public WindowsAuthDTO Dto { get; private set; }

        public string AppliesTo { get; set; }
        public string Domain { get; set; }
        public string Password { get; set; }
        public string Scope { get; set; }
        public bool UseAsDefault
        {
            get
            {
                return _UseAsDefault;
            }
            set
            {
                // RaiseAndSetIfChanged notifies only when the value differs, which is what feeds
                // the constructor's WhenAny subscription.
                this.RaiseAndSetIfChanged(x => x.UseAsDefault, ref _UseAsDefault, value);
            }
        }
        public bool UseDefaultCredentials { get; set; }
        public string Username { get; set; }
    }
}
