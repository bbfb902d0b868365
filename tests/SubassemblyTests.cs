/*
 * Checks from outside how the subassembly assembly compiles a proxy library beside itself from the
 * template in the host folder, and how it uses that library. The constructor copies Host.exe and
 * the assembly into a fresh temp folder. Each test then writes or backdates the template and runs
 * the host through Start, which returns the exit code and combined output. The cases check that
 * every host call is printed with Mark, that the library is rebuilt only when the template is
 * newer, and that a missing or uncompilable template fails the run.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Each case starts the stand-in host under Mono in a fresh folder holding Host.exe and the template,
// with the subassembly assembly in a subfolder.
public class SubassemblyTests
{
	const String Mark = " 0834fc7617114410ac6f02db28011399 13.0.613.0";
	/// <summary>
	/// Four levels above the test binaries' folder; the stubs and src paths below resolve against
	/// it.
	/// </summary>
	static readonly String Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
	/// <summary>
	/// xUnit builds a new instance per test, so no two tests share a folder.
	/// </summary>
	readonly String hostFolder = Directory.CreateTempSubdirectory().FullName;
	String Assembly => Path.Combine(hostFolder, "assembly", "RStO12_Tafel_2_Zeile_3_2_V2020.dll");
	String Library => Path.Combine(hostFolder, "assembly", "0834fc7617114410ac6f02db28011399_Proxy.dll");
	String Template => Path.Combine(hostFolder, "ProxyDllTemplate.tpl");

	public SubassemblyTests()
	{
		Directory.CreateDirectory(Path.GetDirectoryName(Assembly));
		File.Copy(Path.Combine(Root, "stubs/Host/bin/Debug/net48/Host.exe"), Path.Combine(hostFolder, "Host.exe"));
		File.Copy(Path.Combine(Root, "src/bin/Debug/net48/RStO12_Tafel_2_Zeile_3_2_V2020.dll"), Assembly);
	}

	void WriteTemplate(String suffix, int hoursAgo)
	{
		// The suffix follows the version placeholder, so the output shows which template the
		// library was compiled from.
		File.WriteAllText(Template, File.ReadAllText(Path.Combine(Root, "stubs/ProxyDllTemplate.tpl")).Replace("%Version_Proxy%", "%Version_Proxy%" + suffix));
		// Backdating lets a test choose whether the template is newer than the library.
		File.SetLastWriteTime(Template, DateTime.Now.AddHours(-hoursAgo));
	}

	(int ExitCode, String Output) Start()
	{
		using var host = Process.Start(new ProcessStartInfo("mono", new[] { Path.Combine(hostFolder, "Host.exe"), Assembly }) { RedirectStandardOutput = true, RedirectStandardError = true });
		String output = host.StandardOutput.ReadToEnd() + host.StandardError.ReadToEnd();
		host.WaitForExit();
		return (host.ExitCode, output);
	}

	[Fact]
	public void FirstStartCompilesLibraryBesideAssemblyAndForwardsEachCall()
	{
		WriteTemplate("", 0);
		var (exitCode, output) = Start();
		Assert.Equal(0, exitCode);
		Assert.Equal(new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" }.Select(method => method + Mark), output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
		Assert.True(File.Exists(Library));
	}

	[Fact]
	public void LibraryIsRebuiltOnlyWhenTemplateIsNewer()
	{
		WriteTemplate(" first", 3);
		Assert.Contains(Mark + " first", Start().Output);
		// At 2 hours old, the library is older than the 1-hour template, forcing a rebuild; the
		// 4-hour template is older than the rebuilt library and is ignored.
		File.SetLastWriteTime(Library, DateTime.Now.AddHours(-2));
		WriteTemplate(" newer", 1);
		Assert.Contains(Mark + " newer", Start().Output);
		WriteTemplate(" older", 4);
		Assert.Contains(Mark + " newer", Start().Output);
		File.Delete(Template);
		// Without a template, the existing library is still used.
		Assert.Contains(Mark + " newer", Start().Output);
	}

	[Fact]
	public void StartFailsWithoutLibraryAndTemplateOrOnTemplateThatDoesNotCompile()
	{
		var (exitCode, output) = Start();
		Assert.NotEqual(0, exitCode);
		Assert.Contains("ProxyDllTemplate.tpl", output);

		WriteTemplate("", 2);
		Assert.Equal(0, Start().ExitCode);
		// With the library backdated, the freshly written template is newer, so the host
		// recompiles and fails.
		File.SetLastWriteTime(Library, DateTime.Now.AddHours(-1));
		File.WriteAllText(Template, "not C#");
		(exitCode, output) = Start();
		Assert.NotEqual(0, exitCode);
		Assert.Contains("Failed to compile assembly from source!", output);
		Assert.False(File.Exists(Library));
	}
}
