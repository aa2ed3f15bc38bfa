/*
 * Compiles C# or VB source held in CDATA sections of two Script objects into one in-memory
 * assembly, then runs its public static methods by name. Create picks the engine from a type
 * string, and Init must run before RunMethod because it fills m_assembly. CreateAssembly compiles
 * the main script's sources followed by the common script's. Compile errors are shown in a modal
 * dialog before an ApplicationException ends initialization, and call-time failures also surface
 * as ApplicationException with localized text.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.CodeDom;
using System.Xml;
using System.Reflection;
using Zalmevik.DirectControl.Util;
using Zalmevik.DirectControl.GroupPolicy.UI;
using Microsoft.CSharp;
using Microsoft.VisualBasic;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
	abstract class BaseScriptEngine
	{
		/// <summary>
		/// Only the exact, case-sensitive string "dotnetscript" yields an engine; any other value
		/// returns null, which callers must check.
		/// </summary>
		public static BaseScriptEngine Create(string type)
		{
			if (type == "dotnetscript")
			{
				return new DotNetScriptEngine();
			}
			return null;
		}

		protected BaseScriptEngine()
		{
		}

        public abstract void Init(string language, Script script, Script commonScript);
        public abstract object RunMethod(string method, object[] parameters);
    }

	class DotNetScriptEngine : BaseScriptEngine
	{
        Assembly m_assembly;

        public DotNetScriptEngine()
        {
        }

        /// <summary>
        /// Main script parts are added before common ones, so a compile error's source index counts
        /// from the main script's first CDATA; a null result from GetDotNetScript for either script
        /// simply adds nothing.
        /// </summary>
        public override void Init(string language, Script mainScript, Script commonScript)
        {
            Script.DotNetScript dotNetScriptMain = mainScript.GetDotNetScript(language);
            Script.DotNetScript dotNetScriptCommon = commonScript.GetDotNetScript(language);

            List<String> references = new List<String>();
            //add references if needed
            List<XmlCDataSection> cdatas = new List<XmlCDataSection>();
            if (dotNetScriptMain != null)
            {
                references.AddRange(dotNetScriptMain.References);
                cdatas.AddRange(dotNetScriptMain.Cdatas);
            }

            if (dotNetScriptCommon != null)
            {
                references.AddRange(dotNetScriptCommon.References);
                cdatas.AddRange(dotNetScriptCommon.Cdatas);
            }

            m_assembly = CreateAssembly(language, references, cdatas);
        }

        public override object RunMethod(string method, object[] parameters)
        {
            // get type name and method name
            int pos = method.LastIndexOf(".");
            if (pos == -1)
            {
                throw new ApplicationException(Strings.Get("InvalidMethodName", method));
            }

            string typename = method.Substring(0, pos);
            string methodname = method.Substring(pos + 1, method.Length - pos - 1);

            // get class
            Type t = m_assembly.GetModules()[0].GetType(typename);
            if (t == null)
            {
                throw new ApplicationException(Strings.Get("ClassNotFound", typename));
            }

            // get method
            MethodInfo mi = t.GetMethod(methodname, BindingFlags.Public | BindingFlags.Static);
            if (mi == null)
            {
                throw new ApplicationException(Strings.Get("MethodNotFound", methodname));
            }

            // run the method and return the value
            try
            {
                // No target instance is needed for a static method; a parameters array that does
                // not fit the signature makes Invoke throw an argument exception that the catch
                // below does not handle.
                return mi.Invoke(null, parameters);
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the exception thrown inside the script, so the message names the
                // script's own exception type and text rather than the reflection wrapper.
                throw new ApplicationException(Strings.Get("TargetInvokeException", method,
                    e.InnerException.GetType().ToString(),
                    e.InnerException.Message));
            }
        }

		private Assembly CreateAssembly(string language, List<String> references, List<XmlCDataSection> cdatas)
		{
            CodeDomProvider compiler = null;
            // Throws ArgumentException for anything but "C#" or "VB", so the switch below always
            // assigns a compiler.
            DotNetLanguage dotNetLanguage = SchemaType.GetDotNetLanguage(language);
            switch (dotNetLanguage)
            {
                case DotNetLanguage.CSharp:
                    compiler = new CSharpCodeProvider();
                    break;
                case DotNetLanguage.VB:
                    compiler = new VBCodeProvider();
                    break;
            }
			
			CompilerParameters parameters = new CompilerParameters();
			parameters.CompilerOptions = "/target:library /optimize";
			parameters.GenerateExecutable = false;
			parameters.GenerateInMemory = true;
			parameters.IncludeDebugInformation = false;
			parameters.ReferencedAssemblies.Add("mscorlib.dll");
            parameters.ReferencedAssemblies.Add("System.dll");
            foreach (String reference in references)
            {
                if (!parameters.ReferencedAssemblies.Contains(reference))
                {
                    parameters.ReferencedAssemblies.Add(reference);
                }
            }
			
			int i = 0;
			string[] sources = new String[cdatas.Count];
			foreach (XmlCDataSection cdata in cdatas)
			{
				sources[i] = cdata.Value;
				i++;
			}
			CompilerResults results = compiler.CompileAssemblyFromSource(parameters, sources);
			if (results.Errors.HasErrors)
			{
				// show errors
				ScriptErrorDialog dialog = new ScriptErrorDialog(Strings.Get("ErrScriptCompileErrors"));
				
				foreach (CompilerError error in results.Errors)
				{
					// This is the index of the failing source, or -1 when it cannot be read from
					// the file name; the error is still listed when the index is out of range, but
					// no code is attached to it.
					int cdataindex = GetCodeId(error.FileName);
					
					// add error to error dialog
					dialog.AddError(	error.ErrorNumber, 
										error.ErrorText, 
										cdataindex, 
										error.Line, 
										error.Column);
						
					// add all script code to dialog also
					if (cdataindex >= 0 && cdataindex < cdatas.Count)
					{
						dialog.AddCode(cdataindex, cdatas[cdataindex].Value);
					}
				}
				
				// Blocks until the user closes the dialog, then fails initialization so no partly
				// built assembly is kept.
				dialog.ShowDialog();
					
				throw new ApplicationException(Strings.Get("ErrCompileScript"));
			}

			return results.CompiledAssembly;
		}

		/// <summary>
		/// Reads the number between the last two dots of a compiler file name: "...\tmpA1.3.cs"
		/// loses ".cs", leaving "...\tmpA1.3", and yields 3. A name with no dot returns -1, and so
		/// does a non-number in that place, which also traces an error.
		/// </summary>
		private int GetCodeId(string fileName)
		{
			// cut extension
			int pos = fileName.LastIndexOf('.');
			if (pos != -1)
			{
				fileName = fileName.Remove(pos);

                // get sequence
                pos = fileName.LastIndexOf('.');
                if (pos != -1)
                {
                    string id = fileName.Substring(pos + 1, fileName.Length - pos - 1);
                    try
                    {
                        return int.Parse(id);
                    }
                    catch (Exception)
                    {
                        Trace.Error("Faile to parse the id in filename {0}", fileName);
                    }
                }
			}
			return -1;
		}
	}
}
