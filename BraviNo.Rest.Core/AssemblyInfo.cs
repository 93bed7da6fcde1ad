using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("BraviNo.Rest.Core.Tests")]
