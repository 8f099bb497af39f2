/*
 * Runs the xml2html program end to end. Each test writes an XML document and an XSLT stylesheet
 * into its own temporary folder, calls the program's entry point through reflection and captures
 * what it prints. A successful run is checked by its printed line and by the contents of out.html.
 * A failing run must print exactly one matching line and leave no out.html.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace xml2html.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Three book elements, two of them inside section. The DOCTYPE names a catalog.dtd that is
        /// never written, so this document loads only if the DTD is not fetched.
        /// </summary>
        const string Xml = "<?xml version=\"1.0\"?>\n<!DOCTYPE catalog SYSTEM \"catalog.dtd\">\n"
            + "<catalog><section><book>A</book><book>B</book></section><book>C</book></catalog>";
        /// <summary>
        /// Prints the count of book elements and, in brackets, the argLanguageCode parameter. For
        /// example, "&lt;p&gt;3[]&lt;/p&gt;" means three books and an empty code.
        /// </summary>
        const string Xsl = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">"
            + "<xsl:param name=\"argLanguageCode\"/><xsl:template match=\"/\"><html><p>"
            + "<xsl:value-of select=\"count(//book)\"/>[<xsl:value-of select=\"$argLanguageCode\"/>]</p></html>"
            + "</xsl:template></xsl:stylesheet>";
        /// <summary>
        /// xsl:message with terminate="yes" makes the transform throw with the text "stop" after
        /// the output has begun.
        /// </summary>
        const string TerminatingXsl = "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">"
            + "<xsl:template match=\"/\"><html><xsl:message terminate=\"yes\">stop</xsl:message></html></xsl:template></xsl:stylesheet>";

        readonly string dir = Directory.CreateTempSubdirectory("xml2html").FullName;

        // Writes the test's files, runs the program's entry point with args (names relative to
        // the temporary folder) and returns what it printed.
        string Run(string xml, string xsl, params string[] args)
        {
            File.WriteAllText(Path.Combine(dir, "in.xml"), xml);
            File.WriteAllText(Path.Combine(dir, "in.xsl"), xsl);
            // Only the first three arguments are file names. A fourth argument (the XPath) and a
            // fifth (the language code) pass through unchanged.
            for (int i = 0; i < Math.Min(args.Length, 3); i++)
                args[i] = Path.Combine(dir, args[i]);
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Assembly.Load("xml2html").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Restored in finally so that a throwing entry point does not leave later tests
                // printing into this StringWriter.
                Console.SetOut(console);
            }
            // Trim removes the trailing newline, so the result can be compared as one line.
            return output.ToString().Trim();
        }

        string Html => File.ReadAllText(Path.Combine(dir, "out.html"));

        [Fact]
        public void TransformsWholeDocumentWithoutFetchingItsDtd()
        {
            Assert.Equal(Path.Combine(dir, "out.html") + " created successfully!", Run(Xml, Xsl, "in.xml", "in.xsl", "out.html"));
            Assert.Contains("<p>3[]</p>", Html);
        }

        [Fact]
        public void XPathSelectsTheStylesheetsRoot()
        {
            Assert.EndsWith("created successfully!", Run(Xml, Xsl, "in.xml", "in.xsl", "out.html", "/catalog/section"));
            Assert.Contains("<p>2[]</p>", Html);
        }

        [Fact]
        public void LanguageCodeReachesTheStylesheet()
        {
            Assert.EndsWith("created successfully!", Run(Xml, Xsl, "in.xml", "in.xsl", "out.html", "/", "de"));
            Assert.Contains("<p>3[de]</p>", Html);
        }

        [Theory]
        [InlineData(Xml, Xsl, "in.xml|in.xsl", "Usage: MSXSL xml xsl html")]
        [InlineData(Xml, Xsl, "none.xml|in.xsl|out.html", "XML file '.*none.xml' does not exists")]
        [InlineData(Xml, Xsl, "in.xml|none.xsl|out.html", "XSL file '.*none.xsl' does not exists")]
        [InlineData(Xml, Xml, "in.xml|in.xsl|out.html", "Failed to load XSL file '.*in.xsl': XSLT compile error.")]
        [InlineData("<catalog>", Xsl, "in.xml|in.xsl|out.html", "Failed to load XML file '.*in.xml': .+")]
        [InlineData(Xml, Xsl, "in.xml|in.xsl|out.html|/nothing", "Failed to select xPath '/nothing': Path not found")]
        [InlineData(Xml, Xsl, "in.xml|in.xsl|out.html|/[", @"Failed to select xPath '/\[': .+")]
        [InlineData(Xml, Xsl, "in.xml|in.xsl|no/out.html", "Failed to transport file: .+")]
        public void EachFailingStagePrintsOneLineAndWritesNothing(string xml, string xsl, string args, string line)
        {
            // Split unpacks the argument list, which is packed into one InlineData string. The
            // anchors make the whole output match the pattern, and ".*" absorbs the temporary
            // folder's path.
            Assert.Matches("^" + line + "$", Run(xml, xsl, args.Split('|')));
            Assert.False(File.Exists(Path.Combine(dir, "out.html")));
        }

        [Fact]
        public void TransformThatThrowsClosesTheOutputFile()
        {
            Assert.Equal("Failed to transport file: stop", Run(Xml, TerminatingXsl, "in.xml", "in.xsl", "out.html"));
            // Opening the file with FileShare.None fails while the program still holds it, so
            // getting here shows the file was closed despite the exception.
            File.Open(Path.Combine(dir, "out.html"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        }
    }
}
