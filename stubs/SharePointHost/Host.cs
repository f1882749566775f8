/*
 * Stand-in for SharePoint Server as the program that hosts the farm solution: it deploys the
 * solution's files into a web application folder, as SharePoint's hive would hold them
 * (application pages under /_layouts/15, the web part's user control under /_controltemplates/15,
 * the feature and the string resources) in its output folder's "deployed" folder, puts the
 * assemblies in its bin folder, and starts an
 * ASP.NET application domain over it. The in-memory farm and the command interpreter live in that
 * domain, so pages, the feature receiver and the timer job all see the same farm.
 */
using System;
using System.IO;
using System.Web.Hosting;

namespace SharePointHost
{
    public sealed class Host
    {
        private readonly Interpreter interpreter;

        private static readonly string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
        // The folder stays between runs, so that ASP.NET reuses the pages it compiled.
        private static readonly string siteFolder = Path.Combine(baseFolder, "deployed");
        private static bool deployed;

        public Host()
        {
            // Deployed once a process: ASP.NET restarts an application whose files change.
            if (!deployed) Deploy();
            deployed = true;
            interpreter = (Interpreter)ApplicationHost.CreateApplicationHost(typeof(Interpreter), "/", siteFolder);
        }

        private static void Deploy()
        {
            Copy(Path.Combine(baseFolder, "site"), siteFolder);
            Copy(Path.Combine(baseFolder, "Layouts"), Path.Combine(siteFolder, "_layouts", "15"));
            Copy(Path.Combine(baseFolder, "Features"), Path.Combine(siteFolder, "Features"));
            Copy(Path.Combine(baseFolder, "Resources"), Path.Combine(siteFolder, "Resources"));
            string controls = Path.Combine(siteFolder, "_CONTROLTEMPLATES", "15", "SharepointOnpremSolution.WebParts", "Manage Agreements");
            Directory.CreateDirectory(controls);
            CopyFile(Path.Combine(baseFolder, "WebParts", "Manage_Agreements", "Manage_AgreementsUserControl.ascx"), Path.Combine(controls, "Manage AgreementsUserControl.ascx"));
            string bin = Path.Combine(siteFolder, "bin");
            Directory.CreateDirectory(bin);
            foreach (string pattern in new[] { "*.dll", "*.exe" })
                foreach (string file in Directory.GetFiles(baseFolder, pattern)) CopyFile(file, Path.Combine(bin, Path.GetFileName(file)));
        }

        /// <summary>Runs one command line; relative file names are read from directory.</summary>
        public string Execute(string line, string directory = null)
        {
            return interpreter.Execute(line, directory ?? Environment.CurrentDirectory);
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string folder in Directory.GetDirectories(from)) Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
            foreach (string file in Directory.GetFiles(from)) CopyFile(file, Path.Combine(to, Path.GetFileName(file)));
        }

        /// <summary>Copies a file that is missing or older at the target, keeping its time.</summary>
        private static void CopyFile(string from, string to)
        {
            if (File.Exists(to) && File.GetLastWriteTimeUtc(to) >= File.GetLastWriteTimeUtc(from)) return;
            File.Copy(from, to, true);
            File.SetLastWriteTimeUtc(to, File.GetLastWriteTimeUtc(from));
        }
    }
}
