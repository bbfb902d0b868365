// Stand-in for the host program's ProxyDllTemplate.tpl: each method only prints its name, the file name and the version.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
	public class %SubassemblyClassName_Proxy%
	{
		public void Draw() { System.Console.WriteLine("Draw %XamlFileName_Proxy% %Version_Proxy%"); }
		public void GetLogicalNames() { System.Console.WriteLine("GetLogicalNames %XamlFileName_Proxy% %Version_Proxy%"); }
		public void GetInputParameters() { System.Console.WriteLine("GetInputParameters %XamlFileName_Proxy% %Version_Proxy%"); }
		public void GetOutputParameters() { System.Console.WriteLine("GetOutputParameters %XamlFileName_Proxy% %Version_Proxy%"); }
	}
}
