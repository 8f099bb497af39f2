/*
 * A command-line tool that applies an XSLT stylesheet to an XML file and writes the indented UTF-8
 * result to an output file. Main checks the arguments and that both input files exist, then hands
 * them to TransformXml2Html. That method loads the stylesheet, loads the XML, optionally narrows
 * it to one node by XPath, and runs the transform with a language-code parameter. Each stage
 * prints a message and returns on failure, so errors never escape to the caller.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace xml2html
{
    class Program
    {
        /// <summary>
        /// The stages run in order and each must succeed before the next. The output file is only
        /// created once the stylesheet, the document and the node are all in hand.
        /// </summary>
        public static void TransformXml2Html(string xmlFilePath, string xslFilePath, string htmlFilePath, string xPath, string languageCode)
        {
            XmlDocument xdoc; 
            XmlNode xNode;
            XslCompiledTransform xslComTran = null;
            XmlWriter writer;
            XmlWriterSettings settings;
            XsltArgumentList myarg;

            // load Xsl into XslTransform
            try
            {
                myarg = new XsltArgumentList();
                xslComTran = new XslCompiledTransform();
                xslComTran.Load(xslFilePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to load XSL file '" + xslFilePath + "': " + ex.Message);
                return;
            }

            // load the the XML into DOM
            try
            {
                xdoc = new XmlDocument();
                // A null resolver stops the load from fetching external resources such as DTDs or
                // external entities.
                xdoc.XmlResolver = null;
                xdoc.Load(xmlFilePath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to load XML file '" + xmlFilePath + "': " + ex.Message);
                return;
            }

            // get the XML node to process
            try
            {
                // A null path means the whole document is transformed.
                if (xPath == null)
                {
                    xNode = xdoc;
                }
                else
                {
                    xNode = xdoc.SelectSingleNode(xPath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to select xPath '" + xPath + "': " + ex.Message);
                return;
            }

            // SelectSingleNode gives null when nothing matches. The document itself is never null,
            // so this check only matters when a path was given.
            if (xNode == null && xPath != null)
            {
                Console.WriteLine("Failed to select xPath '" + xPath + "': Path not found" );
                return;
            }
            // now process the XML with the XSL
            try
            {
                settings = new XmlWriterSettings();
                settings.Encoding = System.Text.Encoding.UTF8;
                settings.Indent = true;
                settings.IndentChars = " ";
                // The using closes the writer even when Transform throws.
                using (writer = XmlWriter.Create(htmlFilePath, settings))
                {
                    // The empty namespace means the stylesheet must declare the parameter without
                    // a prefix. When no code is supplied, the empty string is passed.
                    myarg.AddParam("argLanguageCode", "", languageCode);   //adds the value for $argLanguageCode
                    // Reading the node through an XmlNodeReader makes it the stylesheet's root, so
                    // "/" patterns match from that node; with no path the whole document is used.
                    xslComTran.Transform(new XmlNodeReader(xNode), myarg, writer);
                    // Closing flushes the buffered output to the file.
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to transport file: " + ex.Message);
                return;
            }
            Console.WriteLine(htmlFilePath + " created successfully!");
        }

        static void Main(string[] args)
        {
            // With fewer than three arguments, only the usage line is printed and nothing is
            // transformed.
            if (args.Length < 3)
            {
                // Display the proper way to call the program.
                Console.WriteLine("Usage: MSXSL xml xsl html");
            }
            else
            {
                String xml, xsl, html, xpath, langcode;
                // Only the two inputs are checked here. A bad output path surfaces later as a
                // transform failure.
                if (!System.IO.File.Exists(args[0]))
                {
                    Console.WriteLine("XML file '" + args[0] + "' does not exists");
                    return;
                }
                if (!System.IO.File.Exists(args[1]))
                {
                    Console.WriteLine("XSL file '" + args[1] + "' does not exists");
                    return;
                }
                xml = args[0];
                xsl = args[1];
                html = args[2];
                // For example, "a.xml b.xsl out.html //body en" gives xpath "//body" and langcode
                // "en". With just three arguments, xpath is null and langcode is empty.
                if (args.Length > 3)
                {
                    xpath = args[3];
                }
                else
                {
                    xpath = null;
                }
                if (args.Length > 4)
                {
                    langcode = args[4];
                }
                else
                {
                    langcode = string.Empty;
                }
                TransformXml2Html(xml, xsl, html, xpath, langcode);
            }
        }
    }
}
