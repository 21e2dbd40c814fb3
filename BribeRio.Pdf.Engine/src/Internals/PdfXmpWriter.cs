/*
 * Reads, builds, edits and writes XMP metadata packets held as an XDocument. Parse and Empty yield
 * a document with an rdf:RDF element, which every editing method requires and looks up through
 * RdfRoot. SetIdentification, SetInfo and AddExtension clear old values with RemoveNamespace or
 * direct removal, add new ones through Main, which picks or creates the receiving rdf:Description,
 * and finish with RemoveEmptyDescriptions. Extension input goes through ParseExtension first and
 * then AddExtension, which replaces earlier properties in the same namespaces and any schema entry
 * with the same namespace URI. Serialize turns the result into UTF-8 bytes inside xpacket
 * instructions.
 */
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace BribeRio.Pdf.Engine.Internals;

// Suppress CA1305/CA1307/CA1304 at file scope.
#pragma warning disable CA1305, CA1307, CA1304

/// <summary>
/// XMP packets and metadata schemas.
/// </summary>
internal static class PdfXmpWriter
{
    /// <summary>
    /// Namespaces used to build and match element and attribute names; KnownPrefixes pairs most of
    /// them with the prefix they are declared under.
    /// </summary>
    internal static readonly XNamespace Rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
    private static readonly XNamespace Meta = "adobe:ns:meta/";
    private static readonly XNamespace Dc = "http://purl.org/dc/elements/1.1/";
    private static readonly XNamespace Xmp = "http://ns.adobe.com/xap/1.0/";
    private static readonly XNamespace Pdf = "http://ns.adobe.com/pdf/1.3/";
    private static readonly XNamespace PdfaId = "http://www.aiim.org/pdfa/ns/id/";
    private static readonly XNamespace PdfaExtension = "http://www.aiim.org/pdfa/ns/extension/";
    private static readonly XNamespace PdfaSchema = "http://www.aiim.org/pdfa/ns/schema#";
    private static readonly XNamespace PdfaProperty = "http://www.aiim.org/pdfa/ns/property#";
    private static readonly XNamespace PdfaType = "http://www.aiim.org/pdfa/ns/type#";

    /// <summary>
    /// Data of the opening xpacket instruction; the begin value is the U+FEFF character, and the id
    /// value is written exactly as given.
    /// </summary>
    private const string PacketBegin = "begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\"";

    /// <summary>
    /// The schema property element name a standard <c>/Info</c> key maps to, or
    /// <see langword="null"/> for any other key.
    /// </summary>
    internal static XName? Property(string infoKey) => infoKey switch
    {
        "Title" => Dc + "title",
        "Author" => Dc + "creator",
        "Subject" => Dc + "description",
        "Keywords" => Pdf + "Keywords",
        "Creator" => Xmp + "CreatorTool",
        "Producer" => Pdf + "Producer",
        "CreationDate" => Xmp + "CreateDate",
        "ModDate" => Xmp + "ModifyDate",
        "MetadataDate" => Xmp + "MetadataDate",
        _ => null,
    };

    /// <summary>
    /// Returns a new settings object on each access, shared by Parse and Fragment: DTDs are
    /// rejected, nothing external is resolved, and input is capped at 16,777,216 characters.
    /// </summary>
    private static XmlReaderSettings Settings => new()
    {
        DtdProcessing = DtdProcessing.Prohibit,
        XmlResolver = null,
        MaxCharactersInDocument = 16_777_216,
    };

    /// <exception cref="FormatException"><paramref name="bytes"/> is not XML.</exception>
    internal static XDocument Parse(byte[] bytes)
    {
        // Only XmlException is translated; the FormatException from RdfRoot passes through
        // unchanged, so callers see FormatException for both cases.
        try
        {
            using var stream = new MemoryStream(bytes);
            using var reader = XmlReader.Create(stream, Settings);
            // Whitespace is preserved so re-serializing keeps the packet's original layout, and
            // RemoveEmptyDescriptions must tidy whitespace itself.
            var document = XDocument.Load(reader, LoadOptions.PreserveWhitespace);
            // Called only to reject XML that has no rdf:RDF element before the document is handed
            // out.
            _ = RdfRoot(document);
            return document;
        }
        catch (XmlException ex)
        {
            throw new FormatException("Malformed XMP metadata.", ex);
        }
    }

    /// <summary>
    /// The new packet has no rdf:Description; Main creates one when the first property is added.
    /// </summary>
    internal static XDocument Empty() => new(
        new XProcessingInstruction("xpacket", PacketBegin),
        new XElement(Meta + "xmpmeta",
            new XAttribute(XNamespace.Xmlns + "x", Meta.NamespaceName),
            new XElement(Rdf + "RDF", new XAttribute(XNamespace.Xmlns + "rdf", Rdf.NamespaceName))),
        new XProcessingInstruction("xpacket", "end=\"w\""));

    /// <summary>Writes the packet as UTF-8 without an XML declaration, adding the xpacket
    /// wrapper when it is missing.</summary>
    internal static byte[] Serialize(XDocument document)
    {
        // Only top-level nodes are checked, and only for a begin instruction; when it is missing,
        // both begin and end instructions are added around the content.
        if (!document.Nodes().OfType<XProcessingInstruction>()
                .Any(pi => pi.Target == "xpacket" && pi.Data.StartsWith("begin", StringComparison.Ordinal)))
        {
            document.AddFirst(new XProcessingInstruction("xpacket", PacketBegin));
            document.Add(new XProcessingInstruction("xpacket", "end=\"w\""));
        }

        using var output = new MemoryStream();
        // UTF8Encoding(false) writes no byte-order mark before the content; the U+FEFF inside the
        // begin instruction is ordinary character data.
        using (var writer = XmlWriter.Create(output, new XmlWriterSettings
               {
                   Encoding = new UTF8Encoding(false),
                   OmitXmlDeclaration = true,
               }))
        {
            // The writer is disposed at the end of this block, flushing its buffer before the
            // stream is copied out.
            document.WriteTo(writer);
        }

        return output.ToArray();
    }

    // --- pdfaid ------------------------------------------------------------

    internal static (string Part, string Conformance)? ReadIdentification(XDocument document)
    {
        // Searches every rdf:Description at any depth, preferring the attribute form over the
        // element form, and returns the first value found, trimmed.
        static string? Value(string name, XDocument document) => document.Descendants(Rdf + "Description")
            .Select(d => (string?)d.Attribute(PdfaId + name) ?? (string?)d.Element(PdfaId + name))
            .FirstOrDefault(v => v != null)?.Trim();

        var part = Value("part", document);
        // No part means no identification at all; a missing conformance becomes "". For example,
        // pdfaid:part="2" with pdfaid:conformance="B" gives ("2", "B").
        return part == null ? null : (part, Value("conformance", document) ?? "");
    }

    /// <summary>Sets, or — with <see langword="null"/> — removes, the identification.</summary>
    internal static void SetIdentification(XDocument document, int? part, string conformance)
    {
        // Every existing pdfaid property, in attribute or element form, is removed first, so
        // setting never leaves two parts behind.
        RemoveNamespace(document, PdfaId);
        if (part.HasValue)
        {
            // Part is written with the invariant culture; conformance is written as given, even
            // when empty.
            var target = Main(document, PdfaId);
            target.Add(new XElement(PdfaId + "part", part.Value.ToString(CultureInfo.InvariantCulture)),
                new XElement(PdfaId + "conformance", conformance));
        }

        RemoveEmptyDescriptions(document);
    }

    // --- /Info metadata ----------------------------------------------------

    internal static void SetInfo(XDocument document, string infoKey, string? value)
    {
        // Only the keys mapped by Property are accepted; any other key throws.
        var name = Property(infoKey) ?? throw new ArgumentOutOfRangeException(nameof(infoKey));
        // Snapshot of the top-level descriptions, taken before elements are removed or added.
        var descriptions = RdfRoot(document).Elements(Rdf + "Description").ToArray();
        foreach (var description in descriptions)
        {
            // The attribute form is always dropped, so a value set here always ends up as an
            // element.
            description.Attribute(name)?.Remove();
        }

        // dc:title and dc:description are language alternatives kept in rdf:Alt; every other
        // property is replaced outright.
        var alternative = name == Dc + "title" || name == Dc + "description";
        if (value == null || !alternative)
        {
            foreach (var description in descriptions)
            {
                description.Elements(name).Remove();
            }

            if (value != null)
            {
                // dc:creator is written as rdf:Seq with a single rdf:li, so SetInfo("Author", "x")
                // yields dc:creator/rdf:Seq/rdf:li "x"; the other properties hold plain text.
                Main(document, name.Namespace).Add(name == Dc + "creator"
                    ? new XElement(name, new XElement(Rdf + "Seq", new XElement(Rdf + "li", value)))
                    : new XElement(name, value));
            }

            RemoveEmptyDescriptions(document);
            return;
        }

        // Existing alternative elements are kept rather than rebuilt, so entries for other
        // languages survive.
        var elements = descriptions.SelectMany(d => d.Elements(name)).ToArray();
        if (elements.Length == 0)
        {
            // A fresh element already holds the x-default entry, and the loop below has nothing to
            // visit because the array is empty.
            Main(document, name.Namespace).Add(new XElement(name, Alternative(value)));
        }

        foreach (var element in elements)
        {
            var alt = element.Element(Rdf + "Alt");
            if (alt == null)
            {
                // An element with no rdf:Alt loses all its content and gets a new Alt that already
                // carries the value.
                element.RemoveNodes();
                alt = Alternative(value);
                element.Add(alt);
            }

            // Only entries tagged xml:lang="x-default" are touched; entries for other languages
            // are left as they are.
            var defaults = alt.Elements(Rdf + "li")
                .Where(li => (string?)li.Attribute(XNamespace.Xml + "lang") == "x-default").ToArray();
            if (defaults.Length == 0)
            {
                // The default entry goes first in the Alt.
                alt.AddFirst(new XElement(Rdf + "li", new XAttribute(XNamespace.Xml + "lang", "x-default"), value));
            }
            else
            {
                foreach (var li in defaults)
                {
                    // When several x-default entries exist, each one receives the value.
                    li.Value = value;
                }
            }
        }

        RemoveEmptyDescriptions(document);
    }

    /// <summary>
    /// An rdf:Alt holding one x-default rdf:li with the value.
    /// </summary>
    private static XElement Alternative(string value) => new(Rdf + "Alt",
        new XElement(Rdf + "li", new XAttribute(XNamespace.Xml + "lang", "x-default"), value));

    // --- extension schemas -------------------------------------------------

    /// <summary>
    /// Parses an extension: the <c>rdf:Description</c> carrying the extension's own
    /// properties, and (unless <paramref name="pdfaSchemaXml"/> is <see langword="null"/>)
    /// the <c>rdf:li</c> describing its schema.
    /// </summary>
    /// <exception cref="ArgumentException">Either fragment does not contain what the
    /// method needs, or a property is in the rdf or pdfaid namespace or in none.</exception>
    internal static (XElement Description, XElement? Schema) ParseExtension(string rdfDescriptionXml, string? pdfaSchemaXml)
    {
        // Null, empty or whitespace input throws before anything is parsed.
        ArgumentException.ThrowIfNullOrWhiteSpace(rdfDescriptionXml);

        // Fragment is a lazy iterator, so ToList is what parses the text and raises its
        // ArgumentException.
        var elements = Fragment(rdfDescriptionXml, nameof(rdfDescriptionXml)).ToList();
        // A property is a child element or an attribute outside the rdf and xml namespaces, so
        // rdf:about alone does not count.
        if (elements.Count != 1 || elements[0].Name != Rdf + "Description" || !Properties(elements[0]).Any())
        {
            throw new ArgumentException("Expected exactly one rdf:Description with at least one property.",
                nameof(rdfDescriptionXml));
        }

        // Rejected because SetIdentification and the RDF structure own those namespaces, and an
        // unqualified property could not be told apart from others.
        if (Properties(elements[0]).Select(p => p.Namespace)
                .Distinct().ToArray()
                .Any(ns => ns == Rdf || ns == PdfaId || ns == XNamespace.Xmlns || ns == XNamespace.None))
        {
            throw new ArgumentException("Extension properties need their own namespace.", nameof(rdfDescriptionXml));
        }

        // rdf:about is always forced to the empty string, replacing any value in the input.
        elements[0].SetAttributeValue(Rdf + "about", "");
        if (pdfaSchemaXml == null)
        {
            return (elements[0], null);
        }

        var parts = Fragment(pdfaSchemaXml, nameof(pdfaSchemaXml)).ToList();
        // A single rdf:li is taken as is; anything else, including several elements, is wrapped in
        // a new rdf:li with rdf:parseType="Resource".
        var schema = parts.Count == 1 && parts[0].Name == Rdf + "li"
            ? parts[0]
            : new XElement(Rdf + "li", new XAttribute(Rdf + "parseType", "Resource"), parts);
        // namespaceURI must hold non-blank text, while prefix only has to exist.
        if (string.IsNullOrWhiteSpace((string?)schema.Element(PdfaSchema + "namespaceURI"))
            || schema.Element(PdfaSchema + "prefix") == null)
        {
            throw new ArgumentException("The extension schema needs pdfaSchema:namespaceURI and pdfaSchema:prefix.",
                nameof(pdfaSchemaXml));
        }

        return (elements[0], schema);
    }

    internal static void AddExtension(XDocument document, XElement description, XElement? schema)
    {
        // Earlier properties in each namespace the extension uses are removed from all top-level
        // descriptions, so adding again replaces rather than duplicates.
        foreach (var ns in Properties(description).Select(p => p.Namespace).Distinct())
        {
            RemoveNamespace(document, ns);
        }

        // A copy is inserted, leaving the caller's element unchanged and free to be added to other
        // documents.
        var clone = new XElement(description);
        RdfRoot(document).Add(clone);
        // Must run after the copy is attached, since redundancy is judged against the declarations
        // in scope at its new parent.
        DropRedundantDeclarations(clone);

        if (schema == null)
        {
            RemoveEmptyDescriptions(document);
            return;
        }

        // The cast relies on ParseExtension having checked that namespaceURI exists.
        var uri = ((string)schema.Element(PdfaSchema + "namespaceURI")!).Trim();
        // Removes earlier schema entries for the same trimmed namespace URI, matching only rdf:li
        // items whose container sits directly inside pdfaExtension:schemas.
        foreach (var existing in document.Descendants(PdfaExtension + "schemas").Descendants(Rdf + "li")
                     .Where(li => li.Parent?.Parent?.Name == PdfaExtension + "schemas"
                                  && ((string?)li.Element(PdfaSchema + "namespaceURI"))?.Trim() == uri).ToArray())
        {
            existing.Remove();
        }

        // New schemas join the first existing Bag; a wrapper description is built only when there
        // is none.
        var bag = document.Descendants(PdfaExtension + "schemas").Elements(Rdf + "Bag").FirstOrDefault();
        if (bag == null)
        {
            bag = new XElement(Rdf + "Bag");
            var wrapper = new XElement(Rdf + "Description",
                new XAttribute(Rdf + "about", ""),
                new XAttribute(XNamespace.Xmlns + "pdfaExtension", PdfaExtension.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "pdfaSchema", PdfaSchema.NamespaceName),
                new XAttribute(XNamespace.Xmlns + "pdfaProperty", PdfaProperty.NamespaceName),
                new XElement(PdfaExtension + "schemas", bag));
            // The new wrapper goes right after the description that holds pdfaid:part, or at the
            // end of rdf:RDF when there is none.
            var anchor = RdfRoot(document).Elements(Rdf + "Description")
                .FirstOrDefault(d => d.Element(PdfaId + "part") != null || d.Attribute(PdfaId + "part") != null);
            if (anchor == null)
            {
                RdfRoot(document).Add(wrapper);
            }
            else
            {
                anchor.AddAfterSelf(wrapper);
            }
        }

        var clonedSchema = new XElement(schema);
        bag.Add(clonedSchema);
        DropRedundantDeclarations(clonedSchema);
        RemoveEmptyDescriptions(document);
    }

    /// <summary>
    /// A declaration is dropped only when the parent already maps the same prefix to the same URI;
    /// differing or new mappings stay.
    /// </summary>
    private static void DropRedundantDeclarations(XElement element)
    {
        foreach (var declaration in element.Attributes()
                     .Where(a => a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.Xmlns)
                     .ToArray())
        {
            if (element.Parent?.GetNamespaceOfPrefix(declaration.Name.LocalName)?.NamespaceName == declaration.Value)
            {
                declaration.Remove();
            }
        }
    }

    private static readonly (string Prefix, XNamespace Namespace)[] KnownPrefixes =
    [
        ("x", Meta), ("rdf", Rdf), ("dc", Dc), ("xmp", Xmp), ("pdf", Pdf),
        ("pdfaid", PdfaId), ("pdfaExtension", PdfaExtension), ("pdfaSchema", PdfaSchema),
        ("pdfaProperty", PdfaProperty), ("pdfaType", PdfaType),
    ];

    /// <summary>
    /// Namespace declarations and rdf: and xml: attributes such as rdf:about and xml:lang are not
    /// properties; everything else, elements and attributes alike, is.
    /// </summary>
    private static IEnumerable<XName> Properties(XElement description) =>
        description.Elements().Select(e => e.Name)
            .Concat(description.Attributes()
                .Where(a => !a.IsNamespaceDeclaration
                            && a.Name.Namespace != Rdf
                            && a.Name.Namespace != XNamespace.Xml)
                .Select(a => a.Name));

    /// <summary>
    /// Only direct rdf:Description children of rdf:RDF are cleaned; namespace declarations stay so
    /// that remaining prefixes still resolve.
    /// </summary>
    private static void RemoveNamespace(XDocument document, XNamespace ns)
    {
        foreach (var description in RdfRoot(document).Elements(Rdf + "Description").ToArray())
        {
            description.Elements().Where(e => e.Name.Namespace == ns).Remove();
            description.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace == ns).Remove();
        }
    }

    /// <summary>
    /// A description counts as empty when Properties finds nothing, even if it still has rdf:about
    /// or namespace declarations.
    /// </summary>
    private static void RemoveEmptyDescriptions(XDocument document)
    {
        foreach (var description in RdfRoot(document).Elements(Rdf + "Description")
                     .Where(d => !Properties(d).Any()).ToArray())
        {
            // The whitespace before the description goes too, so preserved formatting does not
            // leave blank lines behind.
            if (description.PreviousNode is XText text && string.IsNullOrWhiteSpace(text.Value))
            {
                text.Remove();
            }

            description.Remove();
        }
    }

    private static XElement Main(XDocument document, XNamespace ns)
    {
        var rdf = RdfRoot(document);
        // Prefers a description that already holds an element in the namespace, then any
        // description without pdfaExtension:schemas, so ordinary properties stay out of the
        // extension wrapper.
        var target = rdf.Elements(Rdf + "Description")
            .FirstOrDefault(d => d.Elements().Any(e => e.Name.Namespace == ns))
                     ?? rdf.Elements(Rdf + "Description").FirstOrDefault(d => d.Element(PdfaExtension + "schemas") == null);
        target ??= new XElement(Rdf + "Description", new XAttribute(Rdf + "about", ""));
        if (target.Parent == null)
        {
            // A created description is placed first in rdf:RDF.
            rdf.AddFirst(target);
        }

        // A prefix is declared only for a namespace listed in KnownPrefixes that is not yet in
        // scope.
        if (target.GetPrefixOfNamespace(ns) == null)
        {
            var prefix = KnownPrefixes.FirstOrDefault(p => p.Namespace == ns).Prefix;
            if (prefix != null)
            {
                target.SetAttributeValue(XNamespace.Xmlns + prefix, ns.NamespaceName);
            }
        }

        return target;
    }

    /// <summary>
    /// The first rdf:RDF at any depth; its absence is reported as FormatException.
    /// </summary>
    private static XElement RdfRoot(XDocument document) =>
        document.Descendants(Rdf + "RDF").FirstOrDefault()
        ?? throw new FormatException("XMP metadata has no rdf:RDF element.");

    private static IEnumerable<XElement> Fragment(string xml, string parameter)
    {
        // Every known prefix is declared on a wrapper element, so fragments may use them without
        // declaring them.
        var declarations = string.Concat(KnownPrefixes.Select(p => $" xmlns:{p.Prefix}=\"{p.Namespace.NamespaceName}\""));
        XElement wrapper;
        try
        {
            using var input = new StringReader("<oo-fragment" + declarations + ">" + xml + "</oo-fragment>");
            using var reader = XmlReader.Create(input, Settings);
            wrapper = XElement.Load(reader);
        }
        catch (XmlException ex)
        {
            throw new ArgumentException("Malformed XMP fragment: " + ex.Message, parameter, ex);
        }

        // ToList takes a snapshot because each element is detached during the loop.
        foreach (var element in wrapper.Elements().ToList())
        {
            // Collects the namespaces of the element's own name and attributes and those of every
            // descendant, but not those of namespace declarations.
            var used = element.DescendantsAndSelf()
                .SelectMany(e => e.Attributes().Where(a => !a.IsNamespaceDeclaration).Select(a => a.Name.Namespace)
                    .Append(e.Name.Namespace)).ToHashSet();
            foreach (var (prefix, space) in KnownPrefixes)
            {
                // Known declarations are copied onto the element, unless it declares that prefix
                // itself, so their prefixes survive leaving the wrapper.
                if (used.Contains(space) && element.Attribute(XNamespace.Xmlns + prefix) == null)
                {
                    element.SetAttributeValue(XNamespace.Xmlns + prefix, space.NamespaceName);
                }
            }

            // Detached from the wrapper, so callers receive parentless elements.
            element.Remove();
            yield return element;
        }
    }
}
