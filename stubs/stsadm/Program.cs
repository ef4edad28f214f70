// Stand-in for SharePoint's stsadm.exe, which can't be had here. It knows one operation,
// "-o enumssp -all", and answers it from the Ssps element of the farm file named by the
// environment variable SPFARM_XML.
using System;
using System.Xml;

namespace Stsadm
{
    class Program
    {
        static void Main(string[] args)
        {
            XmlDocument farm = new XmlDocument();
            farm.Load(Environment.GetEnvironmentVariable("SPFARM_XML"));
            XmlNode ssps = farm.DocumentElement.SelectSingleNode("Ssps");
            if (string.Join(" ", args) != "-o enumssp -all" || ssps == null)
            {
                Console.WriteLine("Missing operation name or the operation name is invalid.");
                return;
            }
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            using (XmlWriter writer = XmlWriter.Create(Console.Out, settings))
                ssps.WriteTo(writer);
            Console.WriteLine();
            Console.WriteLine("Operation completed successfully.");
        }
    }
}
