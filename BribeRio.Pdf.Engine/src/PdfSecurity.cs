using System.Security.Cryptography;

namespace BribeRio.Pdf.Engine
{
    /// <summary>
    /// Whitelist of user-access and accessibility operations. The numeric values are the
    /// legacy PDF P-flag bits retained for wire serialization.
    /// </summary>
    [Flags]
    public enum PdfPermissions
    {
        /// <summary>No permission bits.</summary>
        None = 0,
        /// <summary>Allows printing.</summary>
        Print = 1 << 2,
        /// <summary>Allows modifying contents.</summary>
        ModifyContents = 1 << 3,
        /// <summary>Allows copying or extracting text and graphics.</summary>
        CopyContent = 1 << 4,
        /// <summary>Allows adding or modifying annotations.</summary>
        Annotate = 1 << 5,
        /// <summary>Allows filling in form fields.</summary>
        FillForms = 1 << 8,
        /// <summary>Allows content extraction for accessibility.</summary>
        ExtractForAccessibility = 1 << 9,
        /// <summary>Allows assembling the document.</summary>
        AssembleDocument = 1 << 10,
        /// <summary>Allows high-quality printing.</summary>
        PrintHighQuality = 1 << 11,
        /// <summary>Allows every explicitly named operation, but no undeclared reserved bit.</summary>
        All = Print | ModifyContents | CopyContent | Annotate | FillForms | ExtractForAccessibility | AssembleDocument | PrintHighQuality
    }

    /// <summary>Name of the built-in security handler.</summary>
    public enum PdfEncryptionAlgorithm
    {
        /// <summary>256-bit AES, using R=6 on save.</summary>
        Aes256,
        /// <summary>128-bit AES, using R=4 on save.</summary>
        Aes128
    }
}

namespace BribeRio.Pdf.Engine.Security
{
    /// <summary>
    /// Members take implicit values from 0 upward. Inserting or reordering a member renumbers every
    /// member after it.
    /// </summary>
    internal enum PdfCryptMethod { Identity, Rc4, AesV2, AesV3 }
}
