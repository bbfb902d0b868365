/*
 * Builds a proxy assembly from a text template when needed, then reaches it through reflection and
 * exposes four calls that pass straight through to it. The static constructor decides whether to
 * regenerate the proxy DLL, compiles it with CompileCodes if needed, and then always calls
 * InitializeMethods to load it. The loaded proxy object and its four MethodInfo handles are
 * static, so every instance of the class forwards to the same proxy object.
 */
using System;
using System.Linq;
using System.Xml.XPath;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Subassembly
{
	internal class RStO12_Tafel_2_Zeile_3_2_V2020
	{
		/// <summary>
		/// Set once by the static constructor through InitializeMethods; the public wrappers only
		/// read these fields.
		/// </summary>
		private static Object _subassemblyProxy = null;
		private static MethodInfo _DrawMethod = null;
		private static MethodInfo _GetLogicalNamesMethod = null;
		private static MethodInfo _GetInputParametersMethod = null;
		private static MethodInfo _GetOutputParametersMethod = null;
		
		static RStO12_Tafel_2_Zeile_3_2_V2020()
		{
			// Initialize methods to empty by default
			_subassemblyProxy = null;
			_DrawMethod = null;
			_GetLogicalNamesMethod = null;
			_GetInputParametersMethod = null;
			_GetOutputParametersMethod = null;
			
			// The proxy DLL sits beside this assembly, but the template is looked up beside the
			// host executable, so the two folders can differ.
			String executeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			String dllPath = Path.Combine(executeFolder, "0834fc7617114410ac6f02db28011399_Proxy.dll");
			
			String storedDLLFolder = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
			String templateFileName = Path.Combine(storedDLLFolder, "ProxyDllTemplate.tpl");
			
			Boolean createProxyDLLs = false;
			
			// The DLL is rebuilt when it is missing, or when the template was written after it
			// (for example, a template saved after the last build). If the DLL exists and no
			// template is present, the existing DLL is kept.
			if ( !File.Exists(dllPath) )
				createProxyDLLs = true;
			else if( File.Exists(templateFileName) ) // We need check time stamp only if template file is provided
			{
				DateTime writeDate = File.GetLastWriteTime(dllPath);
				DateTime templateDate = File.GetLastWriteTime(templateFileName);
				if ( writeDate < templateDate )
					createProxyDLLs = true;
			}
			else // No need to update proxy DLLs
				createProxyDLLs = false;
				
			if( createProxyDLLs )
			{
				const String proxyClassName = "RStO12_Tafel_2_Zeile_3_2_V2020";
				const String filenameAndVersion = "0834fc7617114410ac6f02db28011399";
				const String version = "13.0.613.0";
				String sourceCodes = System.IO.File.ReadAllText(templateFileName);
				// Each occurrence of the three placeholders is replaced with fixed strings before
				// compiling.
				sourceCodes = sourceCodes.Replace("%SubassemblyClassName_Proxy%", proxyClassName);
				sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", filenameAndVersion);
				sourceCodes = sourceCodes.Replace("%Version_Proxy%", version);
				
				String[] referenceAssembliesArray = new String[] { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll"};
				
				// The old DLL is removed first, so the compiler writes a fresh file at the same
				// path.
				if ( File.Exists(dllPath) )
					File.Delete(dllPath);
				// Compile codes and store result to proxy DLL file.
				CompileCodes(sourceCodes, referenceAssembliesArray, dllPath);
			}
			
			// Runs whether or not a build happened, so an existing DLL is loaded as it is.
			InitializeMethods(dllPath);
		}

		private static void InitializeMethods(String dllFile)
		{
			// A load or lookup failure is raised with its cause, so the type initializer fails and
			// the class cannot be used.
			try
			{
				// Create proxy subassembly
				Assembly loadedAssembly = Assembly.LoadFrom (dllFile);
				Type proxyType = loadedAssembly.GetType ("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_2_Zeile_3_2_V2020", true);
				// Methods are looked up by name only; the throw expression turns a missing member
				// into an exception that the catch below wraps.
				_DrawMethod = proxyType.GetMethod ("Draw") ?? throw new MissingMethodException(proxyType.FullName, "Draw");
				_GetLogicalNamesMethod = proxyType.GetMethod ("GetLogicalNames") ?? throw new MissingMethodException(proxyType.FullName, "GetLogicalNames");
				_GetInputParametersMethod = proxyType.GetMethod ("GetInputParameters") ?? throw new MissingMethodException(proxyType.FullName, "GetInputParameters");
				_GetOutputParametersMethod = proxyType.GetMethod ("GetOutputParameters") ?? throw new MissingMethodException(proxyType.FullName, "GetOutputParameters");
				
				// The instance is created only after all four methods were found, and it needs a
				// public parameterless constructor.
				_subassemblyProxy = Activator.CreateInstance(proxyType);
			}
			catch(Exception e)
			{
				throw new ApplicationException("Failed to load proxy assembly " + dllFile, e);
			}
		}
		
		private static void CompileCodes(String sourceCodes, String[] assembliesReferenced, String outputDLLPath)
		{
			// The third argument asks the compiler to include debug information; the DLL is
			// written to the given path.
			System.CodeDom.Compiler.CompilerParameters compilerParameters = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
			compilerParameters.GenerateExecutable = false;
			
			using( Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
			{
				System.CodeDom.Compiler.CompilerResults compilerResults = provider.CompileAssemblyFromSource(compilerParameters, new String[] { sourceCodes } );
	            if (compilerResults.Errors.HasErrors)
	            {
	                // Any compile error stops the static constructor before InitializeMethods
	                // runs.
	                throw new ApplicationException("Failed to compile assembly from source!" + compilerResults.Errors);
	            }
	        }
		}
		
		// Actual RTD methods
		public void Draw() { _DrawMethod.Invoke(_subassemblyProxy, null); }
		/// <summary>
		/// Each wrapper invokes its method with no arguments on the shared proxy object and
		/// discards any return value. An exception thrown inside the proxy reaches the caller
		/// wrapped in a TargetInvocationException.
		/// </summary>
		public void GetLogicalNames() { _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null); }
		public void GetOutputParameters() { _GetOutputParametersMethod.Invoke(_subassemblyProxy, null); }
		public void GetInputParameters() { _GetInputParametersMethod.Invoke(_subassemblyProxy, null); }
	}
}
