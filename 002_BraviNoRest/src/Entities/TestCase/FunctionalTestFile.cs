/*
 * Holds a functional test's stored input, expected response and validation rules. SplitExpected
 * separates the expected text into a leading variable part and a response body, and pretty-prints
 * the body as JSON or XML.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BraviNo.CS.BraviNoHost.Common;
using BraviNo.FS.BraviNoHost.Common;

namespace BraviNo.Rest.Entities.TestCase
{
    public class FunctionalTestFile : TestFile
    {
        public string RespXmlZip { get; set; }

        public string Input { get; set; }
        public string Expected { get; set; }

        public List<TestValidation> Validations { get; set; }

        public FunctionalTestFile()
            : base()
        {
            Validations = new List<TestValidation>();
        }

        internal Tuple<string, string> SplitExpected()
        {
            // Lines are split on CRLF only and each is trimmed at the start. Lines before the
            // first one starting with '<', '{' or '[' go to the variable part; that line and all
            // after it go to the body. The last such line decides the format, so "{" followed
            // later by "<a>" is pretty-printed as XML.
            var parts = Expected.Split(new[] { "\r\n" }, System.StringSplitOptions.None);
            var varText = new StringBuilder();
            var constText = new StringBuilder();
            var isJsonContent = false;
            var allVars = true;

            foreach (var sPart in parts)
            {
                var s = sPart.TrimStart();
                if (s.StartsWith("<") || s.StartsWith("{") || s.StartsWith("["))
                {
                    allVars = false;
                    isJsonContent = s.StartsWith("{") || s.StartsWith("[");
                }

                if (allVars)
                    varText.AppendLine(s);
                else
                    constText.AppendLine(s);
            }

            if (isJsonContent)
            {
                string sConst = constText.ToString();
                // If pretty-printing throws, the body is returned exactly as it was collected.
                try
                {
                    sConst = new JsonPrettyPrinter(new JsonPPStrategyContext()).PrettyPrint(sConst);
                }
                catch { }

                return new Tuple<string, string>(varText.ToString(), sConst);
            }

            {
                string sConst = constText.ToString();
                try
                {
                    sConst = Utils.xmlPrettyPrint(Encoding.UTF8, sConst);
                }
                catch { }

                return new Tuple<string, string>(varText.ToString(), sConst);
            }

        }
    }
}
