/*
 * Starts the SharePoint stand-in host: runs the command files named on the command line, echoing
 * each command and its result, then reads further commands from standard input.
 */
using System;
using System.IO;

namespace SharePointHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Host host = new Host();
            foreach (string file in args)
            {
                foreach (string line in File.ReadAllLines(file))
                {
                    Console.WriteLine("> " + line);
                    Console.Write(host.Execute(line, Path.GetDirectoryName(Path.GetFullPath(file))));
                }
            }
            Console.Write("> ");
            string command;
            while ((command = Console.ReadLine()) != null && command.Trim() != "exit")
            {
                Console.Write(host.Execute(command));
                Console.Write("> ");
            }
            return 0;
        }
    }
}
