using System;
using System.Collections.Generic;
using System.Linq;

namespace BribeRio.FotoReport.Kern.Bericht;


    /// <summary>
    ///  Ergebnis für die Tests
    /// </summary>
    /// <param name="Pdf">Fertiges Pdf zum Testen</param>
    /// <param name="Seiten">Anzahl der Seiten</param>
    /// <param name="Eintraege">Sätze und Zusammenfassungen</param>
    /// <param name="Texte">welcher Text welcher Skale zugeordnet</param>
    /// <param name="Kuerzungen">welche Texte wurden gekürzt</param>
    /// <param name="Bildbytes">Größe der Bilder in Byte</param>
    public sealed record PdfErgebnis (
         byte[] Pdf,
        int Seiten,
        IReadOnlyList<Satzeintrag> Eintraege,
         IReadOnlyList<string> Texte,
         IReadOnlyList<string> Kuerzungen,
        IReadOnlyDictionary<string, int> Bildbytes)
     {
        /// <summary>
        /// Computed on every access from the current Pdf array rather than stored, so it always
        /// matches the bytes held; the int length is widened to long, and a null Pdf throws a
        /// NullReferenceException here.
        /// </summary>
        public long Groesse => this.Pdf.Length;

        /// <summary>
        /// A4-Hochformat
        /// </summary>
        public double SeiteBreite { get; init; } = Satzmasse.SeiteBreite;

        /// <summary>
        /// A4-Hochformat
        /// </summary>
        public double SeiteHoehe { get; init; } = Satzmasse.SeiteHoehe;

    /// <summary>
    /// Die größten Bilder (Debug-Hilfe).
    /// </summary>
    public IEnumerable<KeyValuePair<string, int>> GroessteBilder(int anzahl = 3) =>
        Bildbytes.OrderByDescending(kv => kv.Value).Take(anzahl);
}
