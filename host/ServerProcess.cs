// Starts the stand-in server (stubs/server) on a free loopback port and points the code's fixed
// hosts at it through BestHTTP's TORDELIN_HOSTS setting.
using System;
using System.Diagnostics;
using System.IO;

public static class ServerProcess
{
	static Process process;

	// Returns the server's base URL, starting it once per process.
	public static string Start()
	{
		if (process != null) return Environment.GetEnvironmentVariable("TORDELIN_SERVER");
		var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true, UseShellExecute = false, WorkingDirectory = AppContext.BaseDirectory };
		psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Server.dll"));
		psi.ArgumentList.Add("--urls");
		psi.ArgumentList.Add("http://127.0.0.1:0");
		process = Process.Start(psi);
		string line, url = null;
		while (url == null && (line = process.StandardOutput.ReadLine()) != null)
			if (line.Contains("Now listening on: ")) url = line.Substring(line.IndexOf("http://")).Trim();
		if (url == null) throw new InvalidOperationException("the stand-in server did not start");
		new System.Threading.Thread(() => process.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
		Environment.SetEnvironmentVariable("TORDELIN_SERVER", url);
		Environment.SetEnvironmentVariable("TORDELIN_HOSTS", "*=" + new Uri(url).Authority);
		return url;
	}
}
