// Stand-in for the CAD host program: loads the subassembly assembly given as the argument, creates
// the class by its full name and calls its four methods.
using System;
using System.Reflection;

class Host
{
	static void Main(String[] args)
	{
		Type type = Assembly.LoadFrom(args[0]).GetType("Subassembly.RStO12_Tafel_2_Zeile_3_2_V2020", true);
		Object subassembly = Activator.CreateInstance(type);
		foreach (String method in new String[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
			type.GetMethod(method).Invoke(subassembly, null);
	}
}
