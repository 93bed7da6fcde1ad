-- The main database: its tables and the rows the program reads at start.
-- The data layer runs this file when the database has no tables yet. Log and PerfRun create their own tables.

CREATE TABLE [Cookie] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Url] VARCHAR, [Name] VARCHAR, [Path] VARCHAR, [Cookie] VARCHAR, [IncludeInRequest] INTEGER, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [WindowsAuth] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Username] VARCHAR, [Password] VARCHAR, [Domain] VARCHAR, [UseDefaultCredentials] INTEGER, [UseAsDefault] INTEGER, [Scope] VARCHAR, [AppliesTo] VARCHAR, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [BasicAuth] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Username] VARCHAR, [Password] VARCHAR, [UseAsDefault] INTEGER, [Scope] VARCHAR, [AppliesTo] VARCHAR, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [X509Cert] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [StoreName] VARCHAR, [StoreLocation] VARCHAR, [FindType] VARCHAR, [FindValue] VARCHAR, [OnlyValidCertificates] INTEGER, [IgnoreCertificateErrors] INTEGER, [UseAsDefault] INTEGER, [AppliesTo] VARCHAR, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [RequestSetup] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [ItemKey] VARCHAR, [ItemValue] VARCHAR, [AppliesTo] VARCHAR, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [Settings] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [ItemKey] VARCHAR, [ItemValue] VARCHAR, [AppliesTo] VARCHAR, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [HttpHeaders] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Name] VARCHAR, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [RequestHeaders] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [HttpHeaderID] INTEGER REFERENCES [HttpHeaders]([ID]), [HttpHeaderValue] VARCHAR, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [UriHistory] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Uri] VARCHAR, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [UserAgents] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Name] VARCHAR, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [MimeTypes] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [ContentType] VARCHAR, [Extension] VARCHAR, [Encoding] VARCHAR, [CompressionType] VARCHAR, [Binary] INTEGER, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [Snippet] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [Name] VARCHAR, [SnippetType] VARCHAR, [Snippet] VARCHAR, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [Project] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [ProjectFile] VARCHAR, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);
CREATE TABLE [ClientAuthMode] ([ID] INTEGER PRIMARY KEY AUTOINCREMENT, [AuthMode] VARCHAR, [Scope] VARCHAR, [AppliesTo] VARCHAR, [CreatedBy] VARCHAR, [CreatedDate] TIMESTAMP, [UpdatedBy] VARCHAR, [UpdatedDate] TIMESTAMP);

INSERT INTO [HttpHeaders] ([Name]) VALUES ('Accept'), ('Accept-Charset'), ('Accept-Encoding'), ('Accept-Language'), ('Accept-Datetime'), ('Authorization'), ('Cache-Control'), ('Connection'), ('Cookie'), ('Content-Length'), ('Content-MD5'), ('Content-Type'), ('Date'), ('Expect'), ('From'), ('Host'), ('If-Match'), ('If-Modified-Since'), ('If-None-Match'), ('If-Range'), ('If-Unmodified-Since'), ('Max-Forwards'), ('Origin'), ('Pragma'), ('Proxy-Authorization'), ('Range'), ('Referer'), ('TE'), ('Upgrade'), ('User-Agent'), ('Via'), ('Warning');
INSERT INTO [UserAgents] ([Name]) VALUES
  ('Mozilla/5.0 (Windows NT 10.0; Win64; x64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36'),
  ('Mozilla/5.0 (Windows NT 10.0; Win64; x64; rv:121.0) Gecko/20100101 Firefox/121.0'),
  ('Mozilla/5.0 (Macintosh; Intel Mac OS X 14_2) AppleWebKit/605.1.15 (KHTML, like Gecko) Version/17.2 Safari/605.1.15'),
  ('Mozilla/5.0 (iPhone; CPU iPhone OS 17_2 like Mac OS X) AppleWebKit/605.1.15 (KHTML, like Gecko) Version/17.2 Mobile/15E148 Safari/604.1'),
  ('curl/8.5.0');
INSERT INTO [MimeTypes] ([ContentType], [Extension], [Encoding], [CompressionType], [Binary]) VALUES
  ('application/json', '.json', 'utf-8', '', 0),
  ('application/xml', '.xml', 'utf-8', '', 0),
  ('text/xml', '.xml', 'utf-8', '', 0),
  ('text/plain', '.txt', 'utf-8', '', 0),
  ('text/html', '.html', 'utf-8', '', 0),
  ('text/css', '.css', 'utf-8', '', 0),
  ('text/csv', '.csv', 'utf-8', '', 0),
  ('application/javascript', '.js', 'utf-8', '', 0),
  ('application/x-www-form-urlencoded', '', 'utf-8', '', 0),
  ('multipart/form-data', '', '', '', 0),
  ('application/octet-stream', '.bin', '', '', 1),
  ('application/pdf', '.pdf', '', '', 1),
  ('application/zip', '.zip', '', 'deflate', 1),
  ('application/gzip', '.gz', '', 'gzip', 1),
  ('image/png', '.png', '', '', 1),
  ('image/jpeg', '.jpg', '', '', 1),
  ('image/gif', '.gif', '', '', 1);
INSERT INTO [Snippet] ([Name], [SnippetType]) VALUES ('Default', 'script');
INSERT INTO [Settings] ([ItemKey], [ItemValue], [AppliesTo]) VALUES
  ('ShowStartScreen', 'true', 'Global'),
  ('PrettyPrintXml', 'true', 'Global'),
  ('PrettyPrintJson', 'true', 'Global'),
  ('HeadersNotValidated', 'Date', 'Global');
