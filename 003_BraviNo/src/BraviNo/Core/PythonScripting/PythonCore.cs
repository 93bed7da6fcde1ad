using System.Collections.Generic;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace BraviNo.Core.PythonScripting
{
    /// <summary>
    /// Runs a Python script on IronPython with the given variables in its scope, and checks a
    /// script without running it.
    /// </summary>
    public class PythonCore
    {
        public delegate void ScriptError(ScriptSource source, string message, SourceSpan span, int errorCode, Severity severity);

        /// <summary>
        /// Raised by CheckScript for each problem the compiler reports.
        /// </summary>
        public event ScriptError _ScriptErrorHandler;

        internal readonly Dictionary<string, object> variables;
        readonly string script;
        readonly ScriptEngine engine = Python.CreateEngine();

        public PythonCore(Dictionary<string, object> variables, string script)
        {
            this.variables = variables;
            this.script = script;
            // "from System import Uri" works as on the .NET Framework, where Uri is in System.dll.
            engine.Runtime.LoadAssembly(typeof(System.Uri).Assembly);
        }

        /// <summary>
        /// Runs the script; what it raises reaches the caller.
        /// </summary>
        public void RunScript()
        {
            var scope = engine.CreateScope(variables);
            engine.CreateScriptSourceFromString(script, SourceCodeKind.Statements).Execute(scope);
        }

        public void CheckScript(string text)
        {
            var source = engine.CreateScriptSourceFromString(text, SourceCodeKind.Statements);
            source.Compile(new ErrorReporter(this));
        }

        sealed class ErrorReporter : ErrorListener
        {
            readonly PythonCore core;

            internal ErrorReporter(PythonCore core)
            {
                this.core = core;
            }

            public override void ErrorReported(ScriptSource source, string message, SourceSpan span, int errorCode, Severity severity)
            {
                core._ScriptErrorHandler?.Invoke(source, message, span, errorCode, severity);
            }
        }
    }
}
