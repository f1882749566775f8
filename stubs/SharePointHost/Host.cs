/*
 * Stand-in for SharePoint Server as the program that hosts the farm solution: it deploys the
 * solution's files into a web application folder, as SharePoint's hive would hold them
 * (application pages under /_layouts/15, the web part's user control under /_controltemplates/15,
 * the feature and the string resources), puts the assemblies in its bin folder, and starts an
 * ASP.NET application domain over it. The in-memory farm and the command interpreter live in that
 * domain, so pages, the feature receiver and the timer job all see the same farm.
 */
using System;
using System.IO;
using System.Web.Hosting;

namespace SharePointHost
{
    public sealed class Host : IDisposable
    {
        private readonly string siteFolder;
        private readonly Interpreter interpreter;

        public Host()
        {
            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            siteFolder = Path.Combine(Path.GetTempPath(), "sharepoint-host-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(baseFolder, "site"), siteFolder);
            Copy(Path.Combine(baseFolder, "Layouts"), Path.Combine(siteFolder, "_layouts", "15"));
            Copy(Path.Combine(baseFolder, "Features"), Path.Combine(siteFolder, "Features"));
            Copy(Path.Combine(baseFolder, "Resources"), Path.Combine(siteFolder, "Resources"));
            string controls = Path.Combine(siteFolder, "_CONTROLTEMPLATES", "15", "SharepointOnpremSolution.WebParts", "Manage Agreements");
            Directory.CreateDirectory(controls);
            File.Copy(Path.Combine(baseFolder, "WebParts", "Manage_Agreements", "Manage_AgreementsUserControl.ascx"), Path.Combine(controls, "Manage AgreementsUserControl.ascx"));
            string bin = Path.Combine(siteFolder, "bin");
            Directory.CreateDirectory(bin);
            foreach (string pattern in new[] { "*.dll", "*.exe" })
                foreach (string file in Directory.GetFiles(baseFolder, pattern)) File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            interpreter = (Interpreter)ApplicationHost.CreateApplicationHost(typeof(Interpreter), "/", siteFolder);
        }

        /// <summary>Runs one command line; relative file names are read from directory.</summary>
        public string Execute(string line, string directory = null)
        {
            return interpreter.Execute(line, directory ?? Environment.CurrentDirectory);
        }

        public void Dispose()
        {
            try { Directory.Delete(siteFolder, true); } catch (IOException) { }
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string folder in Directory.GetDirectories(from)) Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)), true);
        }
    }
}
