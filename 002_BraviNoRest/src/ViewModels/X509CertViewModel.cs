/*
 * Backs a form for finding a certificate in an X.509 certificate store and saving the search
 * settings. The user picks a store name, location and find type from fixed lists and enters a find
 * value. SearchCommand runs the search with these and reports whether a certificate was found,
 * which also sets CanSave. SaveCertDetailsCommand stores the criteria with the default and
 * ignore-errors flags and reloads the saved list in AllCertificates. Changing
 * IgnoreCertificateErrors hooks or unhooks an accept-all validation callback on RestCop.
 */
using ReactiveUI;
using ReactiveUI.Xaml;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net.Security;
using System.Reactive.Linq;
using System.Resources;
using System.Security.Cryptography.X509Certificates;
using BraviNo.Core.DataAccess;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;
using BraviNo.Rest.Run;

namespace BraviNo.Rest.ViewModels
{
	public class X509CertViewModel : ReactiveValidatedObject
	{
		private bool _UseAsDefault;
		private bool _IgnoreCertificateErrors;
		private X509FindType _FindType;
		private string _FindValue;
		private bool _OnlyValidCertificates;
		private StoreLocation _StoreLocation;
		private StoreName _StoreName;
		public string _CertStatusVisibility;
		public bool _CanSave;

		public ObservableCollection<StoreName> StoreNames
		{
			get
			{
				// Each get builds a new collection from the fixed list, as do StoreLocations and
				// FindTypes, so every read returns a fresh copy.
				return new ObservableCollection<StoreName>(new List<StoreName>() 
					{
						StoreName.AddressBook,
						StoreName.AuthRoot,
						StoreName.CertificateAuthority,
						StoreName.Disallowed,
						StoreName.My,
						StoreName.Root,
						StoreName.TrustedPeople,
						StoreName.TrustedPublisher
					});
			}
		}

		public ObservableCollection<StoreLocation> StoreLocations
		{
			get
			{
				return new ObservableCollection<StoreLocation>(new List<StoreLocation>() 
					{
						StoreLocation.CurrentUser,
						StoreLocation.LocalMachine
					});
			}
		}

		public ObservableCollection<X509FindType> FindTypes
		{
			get
			{
				return new ObservableCollection<X509FindType>(new List<X509FindType>() 
					{
						X509FindType.FindByApplicationPolicy,
						X509FindType.FindByCertificatePolicy,
						X509FindType.FindByExtension,
						X509FindType.FindByIssuerDistinguishedName,
						X509FindType.FindByIssuerName,
						X509FindType.FindByKeyUsage,
						X509FindType.FindBySerialNumber,
						X509FindType.FindBySubjectDistinguishedName,
						X509FindType.FindBySubjectKeyIdentifier,
						X509FindType.FindBySubjectName,
						X509FindType.FindByTemplateName,
						X509FindType.FindByThumbprint,
						X509FindType.FindByTimeExpired,
						X509FindType.FindByTimeNotYetValid,
						X509FindType.FindByTimeValid
					});
			}
		}
		
		public ReactiveAsyncCommand SearchCommand { get; set; }
		public ReactiveAsyncCommand SaveCertDetailsCommand { get; set; }
		public ReactiveCollection<X509CertDTO> AllCertificates { get; private set; }

		[Required]
		public bool UseAsDefault
		{
			get { return _UseAsDefault; }
			set { this.RaiseAndSetIfChanged(x => x.UseAsDefault, ref _UseAsDefault, value); }
		}
		[Required]
		public bool IgnoreCertificateErrors
		{
			get { return _IgnoreCertificateErrors; }
			set { this.RaiseAndSetIfChanged(x => x.IgnoreCertificateErrors, ref _IgnoreCertificateErrors, value); }
		}
		[Required]
		public X509FindType FindType
		{
			get { return _FindType; }
			set { this.RaiseAndSetIfChanged(x => x.FindType, ref _FindType, value); }
		}
		[Required]
		public string FindValue
		{
			get { return _FindValue; }
			set { this.RaiseAndSetIfChanged(x => x.FindValue, ref _FindValue, value); }
		}
		[Required]
		public bool OnlyValidCertificates
		{
			get { return _OnlyValidCertificates; }
			set { this.RaiseAndSetIfChanged(x => x.OnlyValidCertificates, ref _OnlyValidCertificates, value); }
		}
		[Required]
		public StoreLocation StoreLocation
		{
			get { return _StoreLocation; }
			set { this.RaiseAndSetIfChanged(x => x.StoreLocation, ref _StoreLocation, value); }
		}
		[Required]
		public StoreName StoreName
		{
			get { return _StoreName; }
			set { this.RaiseAndSetIfChanged(x => x.StoreName, ref _StoreName, value); }
		}

		public string CertStatusVisibility
		{
			get { return _CertStatusVisibility; }
			set { this.RaiseAndSetIfChanged(x => x.CertStatusVisibility, ref _CertStatusVisibility, value); }
		}
		public bool CanSave
		{
			get { return _CanSave; }
			set { this.RaiseAndSetIfChanged(x => x.CanSave, ref _CanSave, value); }
		}

		public X509CertViewModel()
		{
			SearchCommand = new ReactiveAsyncCommand();
			// WhenAny also emits the current value on subscribe, so the initial false calls
			// RestoreCertValidation, which does nothing while no callback is held.
			this.WhenAny(x => x.IgnoreCertificateErrors, x => x.Value)
				.Subscribe((d) =>
				{
					if (d == true)
					{
						IgnoreCertErrors();
					}
					else
					{
						RestoreCertValidation();
					}
				});

			SearchCommand.RegisterAsyncAction(_ =>
			{
				var cert = X509CertCop.search(
					this.StoreName, 
					this.StoreLocation, 
					this.FindType, 
					this.FindValue, 
					this.OnlyValidCertificates);

				// The status text stays null until the first search, and CanSave turns false again
				// after a search that finds nothing.
				CertStatusVisibility = cert != null ? "Found" : "Not Found";
				CanSave = cert != null;
			});

			SaveCertDetailsCommand = new ReactiveAsyncCommand();
			SaveCertDetailsCommand.RegisterAsyncAction(_ =>
			{
				X509CertCop.upsertX509SearchCriteria(StoreName, StoreLocation,
					FindType, FindValue, OnlyValidCertificates, UseAsDefault, IgnoreCertificateErrors);
				// AllCertificates has no change notification in its setter, so the event is raised
				// by hand after the list is replaced.
				AllCertificates = new ReactiveCollection<X509CertDTO>(X509CertCop.getAll());
				this.raisePropertyChanged("AllCertificates");
			});

			// The saved list is loaded once here; after that only a save or DeleteCert changes it.
			AllCertificates = new ReactiveCollection<X509CertDTO>(X509CertCop.getAll());
			// Exceptions thrown by either command are forwarded to RestBus.
			this.SearchCommand.ThrownExceptions.Subscribe(exc => RestBus.send(exc));
			this.SaveCertDetailsCommand.ThrownExceptions.Subscribe(exc => RestBus.send(exc));
		}

		private string _AppliesTo;
		public X509CertViewModel(string appliesTo)
			: this()
		{
			_AppliesTo = appliesTo;
		}
		
		// The callback goes to each request that RestCop sends, not to every secure connection of
		// the process.
		private RemoteCertificateValidationCallback _IgnoreCertErrorsCallback;

		private void IgnoreCertErrors()
		{
			// The accept-all callback is attached only when RestCop holds no handler. If one is
			// already there, nothing is stored here, and RestoreCertValidation on this instance
			// then removes nothing.
			if (RestCop.serverCertificateValidation == null || RestCop.serverCertificateValidation.GetInvocationList().Count() == 0)
			{
				_IgnoreCertErrorsCallback =
					(RemoteCertificateValidationCallback)
					((sender, certificate, chain, sslPolicyErrors) => true);
				RestCop.serverCertificateValidation += _IgnoreCertErrorsCallback;
			}
		}

		private void RestoreCertValidation()
		{
			// Only the callback this instance attached is removed, and the field is cleared so a
			// second call does nothing.
			if (_IgnoreCertErrorsCallback != null)
			{
				RestCop.serverCertificateValidation -= _IgnoreCertErrorsCallback;
				_IgnoreCertErrorsCallback = null;
			}
		}

		internal void DeleteCert(object dto)
		{
			var myNodeData = dto as X509CertDTO;
			// The store entry is deleted by ID before the list entry, so if the delete throws the
			// list still shows the certificate.
			X509CertCop.delete(myNodeData.ID);
			AllCertificates.Remove(myNodeData);
		}
	}
}
