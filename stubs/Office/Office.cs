// Stand-in for the Office host applications, made by ProgID (Interaction.CreateObject): an
// application with the command bars an add-in left in it. Deleting a bar says so on the console
// and is kept in Deleted, so that a run shows what an uninstall removed. Not Office: nothing is
// drawn and any bar name is there until it is deleted.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ObroVik.Stubs
{
    public class OfficeApplication
    {
        /// <summary>Every bar deleted in this process, as "Host: bar name".</summary>
        public static readonly List<string> Deleted = new List<string>();

        public CommandBars CommandBars
        {
            get { return new CommandBars(GetType().Name.Replace("Application", "")); }
        }
    }

    public class CommandBars
    {
        private readonly string host;

        internal CommandBars(string host)
        {
            this.host = host;
        }

        public CommandBar this[object index]
        {
            get { return new CommandBar(host, Convert.ToString(index)); }
        }
    }

    public class CommandBar
    {
        private readonly string host;

        internal CommandBar(string host, string name)
        {
            this.host = host;
            Name = name;
        }

        public string Name { get; private set; }

        public void Delete()
        {
            Console.WriteLine("{0}: command bar '{1}' deleted", host, Name);
            OfficeApplication.Deleted.Add(host + ": " + Name);
        }
    }

    [ProgId("Outlook.Application")]
    public class OutlookApplication : OfficeApplication
    {
        /// <summary>Outlook keeps its bars on the explorer window.</summary>
        public OfficeApplication ActiveExplorer()
        {
            return this;
        }
    }

    [ProgId("Excel.Application")]
    public class ExcelApplication : OfficeApplication { }

    [ProgId("Word.Application")]
    public class WordApplication : OfficeApplication { }

    [ProgId("PowerPoint.Application")]
    public class PowerPointApplication : OfficeApplication { }
}

namespace Microsoft.Office.Tools
{
    /// <summary>Stand-in for the VSTO runtime's add-in base class, which an add-in's entry class derives from.</summary>
    public class AddIn { }
}
