/*
 * Turns the RestSharp response assigned to RestResponse into what the response view shows:
 * formatted body text, a header listing, a status label, a status brush and a cookie flag. The
 * constructor wires WhenAny on RestResponse to a selector that builds a ResponseParts bundle from
 * GetFormattedDocument, ExtractHeaders, GetStatusCodeLabel and the cookie count. Subscriptions
 * copy the body and header text into two long-lived TextDocuments, and ToProperty helpers expose
 * the rest. A second subscription sends each non-null response on RestBus together with AppliesTo
 * and RequestUrl, so those two should be set before RestResponse. Formatting also sets
 * HighlightingMode and RespFoldingStrategy as a side effect.
 */
using System;
using System.Linq;
using System.Text;
using ICSharpCode.AvalonEdit.Document;
using System.Windows.Media;
using RestSharp;
using ICSharpCode.AvalonEdit.Highlighting;
using BraviNo.Rest.Core.Config;
using BraviNo.Rest.Core.Logic;
using ReactiveUI;
using System.Reactive.Linq;
using System.Reactive.Threading;
using BraviNo.Rest.Core;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.ViewModels
{
	/// <summary>
	///  HTTP Response Rendering
	/// </summary>
	public class HttpResponseViewModel : ReactiveValidatedObject
	{
		private IRestResponse _RestResponse;
		/// <summary>
		/// Gets or sets the rest response future.
		/// </summary>
		/// <value>
		/// The rest response future.
		/// </value>
		public IRestResponse RestResponse
		{
			get { return _RestResponse; }
			// Assigning a response drives every derived property and the RestBus message through
			// the constructor's WhenAny subscriptions; assigning the same instance again raises
			// nothing.
			set { this.RaiseAndSetIfChanged(x => x.RestResponse, ref _RestResponse, value); }
		}

		private IHighlightingDefinition _HighlightingMode;
		/// <summary>
		/// Selected highlight mode for the response
		/// </summary>
		public IHighlightingDefinition HighlightingMode
		{
			get { return _HighlightingMode; }
			set { this.RaiseAndSetIfChanged(x => x.HighlightingMode, ref _HighlightingMode, value); }
		}

		/// <summary>
		/// Created once in the constructor; later responses only replace its Text, so an editor
		/// bound to this document keeps the same instance.
		/// </summary>
		private TextDocument _ResponseBody;
		/// <summary>
		/// Gets the body of the response if not an image response.
		/// </summary>
		public TextDocument ResponseBody
		{
			get
			{
				return _ResponseBody;
			}
		}

		/// <summary>
		/// True only when the response has a non-null Cookies list with at least one entry; false
		/// before any response arrives.
		/// </summary>
		private ObservableAsPropertyHelper<bool> _HasCookies;
		public bool HasCookies
		{
			get
			{
				return _HasCookies.Value;
			}
		}

		private ObservableAsPropertyHelper<string> _StatusCode;
		/// <summary>
		/// Display label indicating the HttpStatusCode of the response
		/// </summary>
		public string StatusCode
		{
			get
			{
				return _StatusCode.Value;
			}
		}

		private ObservableAsPropertyHelper<SolidColorBrush> _StatusCodeColor;
		/// <summary>
		/// Visual color of the <see cref="HttpStatusCode" />
		/// </summary>
		public SolidColorBrush StatusCodeColor
		{
			get
			{
				return _StatusCodeColor.Value;
			}
		}

		private long _Elapsed;
		/// <summary>
		/// Ellapsed time spent in msec
		/// </summary>
		public long Elapsed
		{
			get { return _Elapsed; }
			set { this.RaiseAndSetIfChanged(x => x.Elapsed, ref _Elapsed, value); }
		}

		private TextDocument _ResponseHeaders;
		/// <summary>
		/// Gets the response headers.
		/// </summary>
		/// <value>
		/// The response headers.
		/// </value>
		public TextDocument ResponseHeaders {
			get { return _ResponseHeaders; }
		}

		/// <summary>
		/// Read when a response arrives and copied into the ResponseInfo sent on RestBus.
		/// </summary>
		public String RequestUrl {
			get;set;
		}

		/// <summary>
		/// Gets or sets the name of the applies to.
		/// </summary>
		/// <value>
		/// The name of the applies to.
		/// </value>
		public String AppliesTo { get; set; }

		/// <summary>
		/// Starts as XML folding; GetFormattedDocument swaps in XML or brace folding when it
		/// recognises a body, and leaves it as it was for other bodies.
		/// </summary>
		public ICSharpCode.AvalonEdit.Folding.AbstractFoldingStrategy RespFoldingStrategy { get; private set; }

		/// <summary>
		/// Returns the Formatted version of the body with the document type passed back in a tuple item1
		/// </summary>
		/// <param name="resp">The resp.</param>
		/// <returns>
		/// A tuple containing item1=document type,item2=body
		/// </returns>
		private Tuple<String, String> GetFormattedDocument(IRestResponse resp)
		{
			// Kept so the content-type sniffing below can put back the caller's value after
			// temporarily overwriting resp.ContentType.
			string orgContentType = resp.ContentType;
			IContentTypeParser ctp = ContentTypeParser.create(resp.ContentType);
			String txt = resp.Content;
			String docType = "";
			// Whitespace-only bodies skip formatting, leave docType empty and may be replaced by
			// the error text further down.
			if (!String.IsNullOrWhiteSpace(txt))
			{
				// Matching on the subtype's suffix means a subtype such as "atom+xml" also counts
				// as XML.
				if (ctp.Subtype.ToLowerInvariant().Trim().EndsWith("xml"))
				{
					docType = "xml";
					// The setting is compared trimmed and case-insensitively, so " True " also
					// turns indenting on.
					if (AppConfig.allSettings()["PrettyPrintXml"].ToLowerInvariant().Trim() == "true")
					{
						// A body that cannot be indented is shown as it came.
						try
						{
							txt = FS.BraviNoHost.Common.Utils.xmlPrettyPrint(Encoding.UTF8, txt);
						}
						catch { }
					}
					this.HighlightingMode = ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance.GetDefinition("XML");
					this.RespFoldingStrategy = new ICSharpCode.AvalonEdit.Folding.XmlFoldingStrategy();
				}
				else if (ctp.Subtype.ToLowerInvariant().Trim().EndsWith("json"))
				{
					docType = "json";
					if (AppConfig.allSettings()["PrettyPrintJson"].ToLowerInvariant().Trim() == "true")
					{
						try
						{
							txt = new CS.BraviNoHost.Common.JsonPrettyPrinter(new CS.BraviNoHost.Common.JsonPPStrategyContext()).PrettyPrint(txt);
						}
						catch { }
					}
					this.HighlightingMode = JsonHighlightingMode();
					this.RespFoldingStrategy = new Editor.BraceFoldingStrategy { OpeningBrace = '{', ClosingBrace = '}' };
				}
				else
				{
					// Content types that name neither format are sniffed from the body. The
					// bracket test runs on the untrimmed text, so a body with leading whitespace
					// before "{" is not taken as JSON, while the XML test trims the start.
					if ((txt.StartsWith("[") && txt.EndsWith("]")) || (txt.StartsWith("{") && txt.EndsWith("}")))
					{
						resp.ContentType = "application/json";
						// The recursive call sees the forced type and takes the JSON branch, which
						// ends the recursion; e.g. "text/plain" with body "[1,2]" returns ("json",
						// formatted text) and resp.ContentType is "text/plain" again.
						var formatted = this.GetFormattedDocument(resp);
						resp.ContentType = orgContentType;
						return formatted;
					}
					if (txt.TrimStart().StartsWith("<?xml"))
					{
						resp.ContentType = "application/xml";
						var formatted = this.GetFormattedDocument(resp);
						resp.ContentType = orgContentType;
						return formatted;
					}
				}
			}
			// A response with no body but a transport error shows the exception's full text
			// instead, so a failed request still displays something.
			if (String.IsNullOrWhiteSpace(txt) && resp.ErrorException != null)
			{
				txt = resp.ErrorException.ToString();
			}
			return Tuple.Create(docType, txt);
		}

		/// <summary>
		/// Loads the highlighting definition used for JSON responses.
		/// </summary>
		/// <returns></returns>
		private IHighlightingDefinition JsonHighlightingMode()
		{
			// The JSON definition is parsed from the AppResources.Json bytes on each call, while
			// XML uses the definition the highlighting manager already holds.
			return ICSharpCode.AvalonEdit.Highlighting.Xshd.HighlightingLoader.Load(new System.Xml.XmlTextReader(new System.IO.MemoryStream(AppResources.Json)), ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance);
		}

		private String ExtractHeaders(IRestResponse resp)
		{
			if (resp == null) return "";
			StringBuilder sb = new StringBuilder();
			// One "Name: Value" line per header, each ending with the platform newline, e.g.
			// "Content-Type: text/html"; a null response gives an empty listing.
			foreach (Parameter p in resp.Headers)
			{
				sb.AppendFormat("{0}: {1}" + Environment.NewLine, p.Name, p.Value);
			}
			return sb.ToString();
		}

		public HttpResponseViewModel()
		{
			RespFoldingStrategy = new ICSharpCode.AvalonEdit.Folding.XmlFoldingStrategy();
			this._ResponseBody = new TextDocument { Text = "" };
			this._ResponseHeaders = new TextDocument { Text = "" };
			// For a null response the selector yields an empty body, "<unknown>" as label, -1 as
			// code (mapped to dark gray) and no cookies.
			IObservable<ResponseParts<Tuple<String, String>, String, String, int,bool>> responseParts = this.WhenAny(x => x.RestResponse, x =>
			{
				return new ResponseParts<Tuple<String, String>, String, String, int, bool>
				(
					x.Value == null ? Tuple.Create(String.Empty, String.Empty) : GetFormattedDocument(x.Value),
					ExtractHeaders(x.Value),
					x.Value == null ? "<unknown>" : GetStatusCodeLabel(x.Value.StatusCode),
					x.Value == null ? -1 : Convert.ToInt32(x.Value.StatusCode),
					x.Value == null ? false : (x.Value.Cookies != null && x.Value.Cookies.Count > 0)
				);
			});

			this.WhenAny(x => x.RestResponse, x => x.Value).
				Subscribe(resp =>
				{
					if (resp != null)
					{
						ResponseInfo ri = new ResponseInfo {
							AppliesTo = AppliesTo,
							Url = RequestUrl,
							Response = resp
						};
						RestBus.send(new DataMessage<ResponseInfo>(typeof(HttpResponseViewModel).FullName) { Payload = ri });
					}
				});
			
			responseParts.Select(parts => parts.ResponseBody.Item2).
				Subscribe(txt =>
				{
					this.ResponseBody.Text = txt;
				});

			responseParts.Select(parts => parts.ResponseHeader).
				Subscribe(txt =>
				{
					this.ResponseHeaders.Text = txt;
				});

			// Each ToProperty starts from the given default (false, null, null) and then follows
			// the values computed from responseParts.
			this._HasCookies = responseParts.Select(parts => parts.HasCookies).ToProperty(this, s => s.HasCookies, false);
			this._StatusCode = responseParts.Select(parts => parts.StatusCode).ToProperty(this, x => x.StatusCode, default(string));
			this._StatusCodeColor = responseParts.Select(parts => GetStatusColor(parts.StatusCodeInteger)).ToProperty(this, x => x.StatusCodeColor, default(SolidColorBrush));

			SetupListeners();
		}

		private void SetupListeners()
		{

		}

		/// <summary>
		/// Gets the color of the status.
		/// </summary>
		/// <param name="statusCode">The status code.</param>
		/// <returns></returns>
		private SolidColorBrush GetStatusColor(int statusCode)
		{
			// Codes map to colors by hundreds range, e.g. 204 to green and 404 to red; the -1 used
			// for a null response, and anything under 100 or from 600 up, falls through to dark
			// gray.
			if (statusCode >= 100 && statusCode < 200) return new SolidColorBrush(Colors.Blue);
			if (statusCode >= 200 && statusCode < 300) return new SolidColorBrush(Colors.Green);
			if (statusCode >= 300 && statusCode < 400) return new SolidColorBrush(Colors.Orange);
			if (statusCode >= 400 && statusCode < 500) return new SolidColorBrush(Colors.Red);
			if (statusCode >= 500 && statusCode < 600) return new SolidColorBrush(Colors.Firebrick);
			return new SolidColorBrush(Colors.DarkGray);
		}

		private string GetStatusCodeLabel(System.Net.HttpStatusCode httpStatusCode)
		{
			// Builds "code (name)", e.g. 404 becomes "404 (NotFound)". A code with no enum member
			// gets a null name, which string.Format prints as nothing, giving "599 ()".
			int code = Convert.ToInt32(httpStatusCode);
			string name = System.Enum.GetName(typeof(System.Net.HttpStatusCode), httpStatusCode);
			string rtn = string.Format("{0} ({1})", code, name);
			// Zero, which carries no HTTP meaning, is shown as "<unknown>" to match the
			// null-response label.
			if (code == 0)
			{
				rtn = "<unknown>";
			}
			return rtn;
		}

	}
}
