/*
 * Edits the stored cookies for one URL. The constructor loads the cookies matching that URL from
 * CookieMonster into Cookies and seeds CurrentCookie with placeholder values for the editor form.
 * Adding, saving and clearing run as async commands that write through CookieMonster. Adding and
 * clearing then re-run ImportCookiesCommand, so Cookies is rebuilt from the store.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using ReactiveUI;
using ReactiveUI.Xaml;
using RestSharp;
using System.Linq.Expressions;
using System.Net;
using BraviNo.Rest.Core;
using BraviNo.Rest.Core.Logic;
using BraviNo.Rest.DataAccess;

namespace BraviNo.Rest.ViewModels
{
	public class CookieEditorViewModel : ReactiveValidatedObject
	{
		#region Public members

		#region Model

		#region Boolean Flags
		bool _AutoImportResponseCookies;
		public bool AutoImportResponseCookies
		{
			get { return _AutoImportResponseCookies; }
			set { this.RaiseAndSetIfChanged(x => x.AutoImportResponseCookies, ref _AutoImportResponseCookies, value); }
		}

		#endregion

		#endregion

		#region Commands

		public ReactiveAsyncCommand NewCookieCommand { get; private set; }
		public ReactiveAsyncCommand SaveCookiesCommand { get; private set; }
		public ReactiveAsyncCommand ImportCookiesCommand { get; private set; }
		public ReactiveAsyncCommand ClearCookiesCommand { get; private set; }

		#endregion

		#region View Properties

		/// <summary>
		/// Stored as the include-in-request flag of a newly added cookie; starts true.
		/// </summary>
		bool _CurrentCookieIsChecked;
		public bool CurrentCookieIsChecked
		{
			get { return _CurrentCookieIsChecked; }
			set { this.RaiseAndSetIfChanged(x => x.CurrentCookieIsChecked, ref _CurrentCookieIsChecked, value); }
		}

		Cookie _CurrentCookie;
		public Cookie CurrentCookie
		{
			get { return _CurrentCookie; }
			set { this.RaiseAndSetIfChanged(x => x.CurrentCookie, ref _CurrentCookie, value); }
		}

		/// <summary>
		/// Cleared and refilled on each import.
		/// </summary>
		public ReactiveCollection<CookieDTO> Cookies { get; private set; }

		/// <summary>
		/// Filters imported cookies and keys every write. It must parse as an absolute URI, because
		/// the constructor takes the cookie domain from it.
		/// </summary>
		public string Url { get; private set; }

		#endregion

		#endregion

		#region Constructor

		public CookieEditorViewModel(string url)
		{
			Url = url;

			CurrentCookieIsChecked = true;

			Cookies = new ReactiveCollection<CookieDTO>();

			NewCookieCommand = new ReactiveAsyncCommand();
			// The list is imported again once the upsert has finished, so it holds the new cookie.
			NewCookieCommand.RegisterAsyncFunction(_ =>
			{
				// A blank name or value skips the write, but the subscription below still re-runs
				// the import.
				if (
					String.IsNullOrWhiteSpace(CurrentCookie.Name) ||
					String.IsNullOrWhiteSpace(CurrentCookie.Value)
				)
				{
					return "";
				}

				// Copies the editor's System.Net.Cookie into a RestSharp cookie so
				// CookieParser.print can turn it into the stored cookie text.
				var c = new RestResponseCookie()
				{
					Comment = CurrentCookie.Comment,
					CommentUri = CurrentCookie.CommentUri,
					Discard = CurrentCookie.Discard,
					Domain = CurrentCookie.Domain,
					Expired = CurrentCookie.Expired,
					Expires = CurrentCookie.Expires,
					HttpOnly = CurrentCookie.HttpOnly,
					Name = CurrentCookie.Name,
					Path = CurrentCookie.Path,
					Port = CurrentCookie.Port,
					Secure = CurrentCookie.Secure,
					TimeStamp = CurrentCookie.TimeStamp,
					Value = CurrentCookie.Value,
					Version = CurrentCookie.Version
				};

				CookieMonster.upsertCookie2(Url, CurrentCookie.Name, CurrentCookie.Path, CookieParser.print(c), CurrentCookieIsChecked);
				return "";
			}).Subscribe(_ => ImportCookiesCommand.Execute(null));

			SaveCookiesCommand = new ReactiveAsyncCommand();
			SaveCookiesCommand.RegisterAsyncAction(_ =>
			{
				// Writes every listed cookie back with its IncludeInRequest flag; because it is an
				// upsert, a cookie deleted from the store in the meantime is inserted again.
				foreach(var c in Cookies)
				{
					CookieMonster.upsertCookie2(Url, c.Name, c.Path, c.Cookie, c.IncludeInRequest);
				}
			});

			ImportCookiesCommand = new ReactiveAsyncCommand();

			// Matches by exact string equality, so a URL differing only by a trailing slash counts
			// as a different URL.
			ImportCookiesCommand.RegisterAsyncFunction(_ => CookieMonster.getCurrentCookies().Where(c => c.Url == Url))
			                    .Subscribe(all =>
			                    {
			                        Cookies.Clear();
			                        foreach (var cookie in all)
			                        {
			                            Cookies.Add(cookie);
			                        }
			                    });

			// Domain is the host part of Url; Uri's constructor throws here for a relative or
			// malformed Url.
			CurrentCookie = new Cookie()
			{
				Comment = "{Sample Comment: Hell hath no fury like a cookie scorned}",
				CommentUri = null,
				Domain = new Uri(Url).Host,
				Expired = false,
				HttpOnly = false,
				Name = "{CookieNameGoesHere}",
				Path = "/",
				Port = "",
				Value = "{CookieValueGoesHere}",
			};

			ClearCookiesCommand = new ReactiveAsyncCommand();
			ClearCookiesCommand.RegisterAsyncFunction(_ =>
			{
				// Deletes every stored cookie of Url; the import that follows therefore empties
				// Cookies.
				CookieMonster.deleteCookiesOf(Url);
				return "";
			}).Subscribe(_ => ImportCookiesCommand.Execute(null));


			//Importing from DAL
			ImportCookiesCommand.Execute(null);
		}

		#endregion
	}
}
