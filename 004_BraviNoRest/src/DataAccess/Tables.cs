/*
 * Declares one [Serializable] row class per table, each deriving from BaseDTO, and, for most of
 * them, a DAO<T> subclass whose only work is to hand its connection string to the generic base. A
 * caller builds a table's DAO from a connection string and reads or writes that table's DTO
 * through it. PerfRunDTO rows go instead through PerfRunDAO, which SimpleTestStrategy builds with
 * an AppliesTo key, a process id and a batch size.
 */
using System;
using BraviNo.Core.DataAccess;
using BraviNo.Rest.Messaging;

namespace BraviNo.Rest.DataAccess
{
    // The DTO of each table with its DAO. Each DTO property is the column of the same name.

    [Serializable]
    public class LogDTO : BaseDTO
    {
        /// <summary>
        /// Uses the Messaging Level enum, the same type whose Error and Warning values the
        /// dashboard's message boxes switch on.
        /// </summary>
        public Level Level { get; set; }
        public string LogSource { get; set; }
        public DateTime LogStamp { get; set; }
        public string Message { get; set; }
        public int ProcessID { get; set; }
    }

    [Serializable]
    public class CookieDTO : BaseDTO
    {
        public string Url { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        /// <summary>
        /// The cookie as CookieParser.print writes it.
        /// </summary>
        public string Cookie { get; set; }
        public bool IncludeInRequest { get; set; }
    }

    [Serializable]
    public class WindowsAuthDTO : BaseDTO
    {
        public string Username { get; set; }
        /// <summary>
        /// Encrypted with StringEncryptionOps.
        /// </summary>
        public string Password { get; set; }
        public string Domain { get; set; }
        public bool UseDefaultCredentials { get; set; }
        public bool UseAsDefault { get; set; }
        /// <summary>
        /// "host:port" of the address the account is for.
        /// </summary>
        public string Scope { get; set; }
        public string AppliesTo { get; set; }
    }

    [Serializable]
    public class BasicAuthDTO : BaseDTO
    {
        /// <summary>
        /// Backing field of UseAsDefault, internal so code in this assembly can read or set the
        /// default flag without the property.
        /// </summary>
        internal bool useAsDefault;

        public string Username { get; set; }
        /// <summary>
        /// Encrypted with StringEncryptionOps.
        /// </summary>
        public string Password { get; set; }
        public bool UseAsDefault { get { return useAsDefault; } set { useAsDefault = value; } }
        public string Scope { get; set; }
        public string AppliesTo { get; set; }
    }

    /// <summary>
    /// Search criteria of a client certificate; the enum values are kept by name.
    /// </summary>
    [Serializable]
    public class X509CertDTO : BaseDTO
    {
        /// <summary>
        /// Backing field of UseAsDefault, as in BasicAuthDTO.
        /// </summary>
        internal bool useAsDefault;

        public string StoreName { get; set; }
        public string StoreLocation { get; set; }
        public string FindType { get; set; }
        public string FindValue { get; set; }
        public bool OnlyValidCertificates { get; set; }
        public bool IgnoreCertificateErrors { get; set; }
        public bool UseAsDefault { get { return useAsDefault; } set { useAsDefault = value; } }
        public string AppliesTo { get; set; }
    }

    /// <summary>
    /// Same three columns as SettingsDTO; the two classes differ only in the table and DAO they
    /// belong to.
    /// </summary>
    [Serializable]
    public class RequestSetupDTO : BaseDTO
    {
        public string ItemKey { get; set; }
        public string ItemValue { get; set; }
        public string AppliesTo { get; set; }
    }

    [Serializable]
    public class SettingsDTO : BaseDTO
    {
        public string ItemKey { get; set; }
        public string ItemValue { get; set; }
        public string AppliesTo { get; set; }
    }

    /// <summary>
    /// A default header: the ID of its HttpHeaders row and the value to send.
    /// </summary>
    [Serializable]
    public class RequestHeadersDTO : BaseDTO
    {
        public int HttpHeaderID { get; set; }
        public string HttpHeaderValue { get; set; }
    }

    [Serializable]
    public class HttpHeadersDTO : BaseDTO
    {
        public string Name { get; set; }
    }

    [Serializable]
    public class UserAgentsDTO : BaseDTO
    {
        public string Name { get; set; }
    }

    [Serializable]
    public class UriHistoryDTO : BaseDTO
    {
        public string Uri { get; set; }
    }

    [Serializable]
    public class MimeTypesDTO : BaseDTO
    {
        public string ContentType { get; set; }
        public string Extension { get; set; }
        public string Encoding { get; set; }
        public string CompressionType { get; set; }
        /// <summary>
        /// 1 for binary content, 0 for text.
        /// </summary>
        public int Binary { get; set; }
    }

    [Serializable]
    public class SnippetDTO : BaseDTO
    {
        /// <summary>
        /// The tests expect SnippetCop.upsert to key rows on Name within a SnippetType: upserting
        /// "a" twice leaves one row with the second text, and a new name adds a row.
        /// </summary>
        public string Name { get; set; }
        public string SnippetType { get; set; }
        public string Snippet { get; set; }
    }

    [Serializable]
    public class ProjectDTO : BaseDTO
    {
        /// <summary>
        /// The tests expect one path given with forward or back slashes to be stored once, in its
        /// backslash form. They also expect a project whose file no longer exists to be left out of
        /// ProjectCop.getAllValid.
        /// </summary>
        public string ProjectFile { get; set; }
    }

    [Serializable]
    public class ClientAuthModeDTO : BaseDTO
    {
        /// <summary>
        /// The AuthMode name: Anonymous, Basic or Windows.
        /// </summary>
        public string AuthMode { get; set; }
        public string Scope { get; set; }
        public string AppliesTo { get; set; }
    }

    /// <summary>
    /// One call of a load test.
    /// </summary>
    [Serializable]
    public class PerfRunDTO : BaseDTO
    {
        internal int elapsed;
        internal int respLength;

        /// <summary>
        /// storeTestData takes this from Thread.CurrentThread.Name, which is null for a thread that
        /// was never named.
        /// </summary>
        public string ThreadName { get; set; }
        /// <summary>
        /// storeTestData fills AppliesTo from the strategy's AppliesTo and ProcessID from the
        /// current process id. The strategy's init clears rows by these same two values before each
        /// run.
        /// </summary>
        public string AppliesTo { get; set; }
        public int ProcessID { get; set; }
        /// <summary>
        /// Whole milliseconds: storeTestData converts the call's elapsed time with Convert.ToInt32,
        /// which rounds halves to even, so 12.5 ms is stored as 12 and 13.5 ms as 14.
        /// </summary>
        public int Elapsed { get { return elapsed; } set { elapsed = value; } }
        /// <summary>
        /// storeTestData always writes 1 here, so the column counts calls rather than bytes sent.
        /// </summary>
        public int RequestLength { get; set; }
        /// <summary>
        /// Taken from the response's ContentLength through Convert.ToInt32, which throws
        /// OverflowException for a value above int.MaxValue.
        /// </summary>
        public int ResponseLength { get { return respLength; } set { respLength = value; } }
        /// <summary>
        /// The HttpStatusCode member name, for example "OK" for 200, not the number; Enum.GetName
        /// returns null for a code that has no member.
        /// </summary>
        public string ResponseCode { get; set; }
    }

    /// <summary>
    /// Each DAO below only forwards its connection string, so everything it does comes from
    /// DAO&lt;T&gt; for its DTO type.
    /// </summary>
    public class LogDAO : DAO<LogDTO> { public LogDAO(string connectionString) : base(connectionString) { } }
    public class CookieDAO : DAO<CookieDTO> { public CookieDAO(string connectionString) : base(connectionString) { } }
    public class WindowsAuthDAO : DAO<WindowsAuthDTO> { public WindowsAuthDAO(string connectionString) : base(connectionString) { } }
    public class BasicAuthDAO : DAO<BasicAuthDTO> { public BasicAuthDAO(string connectionString) : base(connectionString) { } }
    public class X509CertDAO : DAO<X509CertDTO> { public X509CertDAO(string connectionString) : base(connectionString) { } }
    public class RequestSetupDAO : DAO<RequestSetupDTO> { public RequestSetupDAO(string connectionString) : base(connectionString) { } }
    public class RequestHeadersDAO : DAO<RequestHeadersDTO> { public RequestHeadersDAO(string connectionString) : base(connectionString) { } }
    public class HttpHeadersDAO : DAO<HttpHeadersDTO> { public HttpHeadersDAO(string connectionString) : base(connectionString) { } }
    public class UriHistoryDAO : DAO<UriHistoryDTO> { public UriHistoryDAO(string connectionString) : base(connectionString) { } }
    public class UserAgentsDAO : DAO<UserAgentsDTO> { public UserAgentsDAO(string connectionString) : base(connectionString) { } }
    public class MimeTypesDAO : DAO<MimeTypesDTO> { public MimeTypesDAO(string connectionString) : base(connectionString) { } }
    public class SettingsDAO : DAO<SettingsDTO> { public SettingsDAO(string connectionString) : base(connectionString) { } }
    public class SnippetDAO : DAO<SnippetDTO> { public SnippetDAO(string connectionString) : base(connectionString) { } }
    public class ProjectDAO : DAO<ProjectDTO> { public ProjectDAO(string connectionString) : base(connectionString) { } }
    public class ClientAuthModeDAO : DAO<ClientAuthModeDTO> { public ClientAuthModeDAO(string connectionString) : base(connectionString) { } }
}
