using System.Collections.Generic;
using PdfSharpCore.Fonts;
using PdfSharpCore.Utils;

namespace BraviNo.Rest.Entities.Reporting
{
    /// <summary>
    /// Finds the report fonts among the system's fonts. Where a family the styles name is not
    /// installed (Segoe UI, Tahoma and Courier New outside Windows), a DejaVu font stands in.
    /// </summary>
    internal sealed class ReportFontResolver : IFontResolver
    {
        static readonly Dictionary<string, string> StandIns = new Dictionary<string, string> { { "Courier New", "DejaVu Sans Mono" } };
        readonly FontResolver system = new FontResolver { NullIfFontNotFound = true };

        /// <summary>
        /// Set once, before the first report is rendered.
        /// </summary>
        internal static void install()
        {
            lock (StandIns)
            {
                if (!(GlobalFontSettings.FontResolver is ReportFontResolver))
                {
                    GlobalFontSettings.FontResolver = new ReportFontResolver();
                }
            }
        }

        public string DefaultFontName => system.DefaultFontName;

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            string standIn;
            return system.ResolveTypeface(familyName, isBold, isItalic)
                ?? system.ResolveTypeface(StandIns.TryGetValue(familyName, out standIn) ? standIn : "DejaVu Sans", isBold, isItalic);
        }

        public byte[] GetFont(string faceName)
        {
            return system.GetFont(faceName);
        }
    }
}
