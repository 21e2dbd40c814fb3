using System.Globalization;
using BribeRio.FotoReport.Kern.Ablage;

namespace BribeRio.FotoReport.Kern.Muster;

public sealed record Vorlagenbeispiel(
    string Id, string VorlageId, string Titel, string Beschreibung,
    int Punkte, int Fotos,
    Func<string, (ProjektAblage A, Modell.Projekt P)> Anlegen);

/// <summary>
/// Fertige Musterprojekte in entpackten Projektordnern mit echten
/// Bilddateien und gefüllten Feldern für die mitgelieferten Vorlagen.
/// </summary>
public static partial class Vorlagenbeispiele
{
    /// <summary>Baut ein entpacktes Beispielprojekt mit echten Bilddateien im
    /// Arbeitsordner.</summary>
    private sealed partial class Aufbau
    {
        /// <summary>Prüft einen eingetragenen Feldwert auf Gültigkeit und
        /// gespeicherte Schreibweise. Ein Wert, der beim Normalisieren anders
        /// würde, bricht das Musterprojekt ab.</summary>
        private static void Pruefe(Vorlagen.Feld feld, string wert)
        {
            // Both checks must pass: the value has to be valid, and normalizing it may change
            // nothing beyond the trim. The sample then stores exactly what the app itself would
            // store.
            if (!Modell.Feldwerte.IstGueltig(feld.Typ, wert)
                || Modell.Feldwerte.Normalisiere(feld.Typ, wert) != wert.Trim())
                throw new ArgumentException(
                    $"„{wert}“ ist für „{feld.Schluessel}“ ({feld.Typ}) nicht in der gespeicherten Schreibweise.");
        }

        /// <summary>Schreibt die Fotos als Kamerabilder und übernimmt sie in der
        /// angegebenen Reihenfolge. Je Bild die Aufnahmezeit als Stunde:Minute
        /// am gemeinsamen oder eigenen Tag; die Zeiten müssen aufsteigen.</summary>
        public List<Modell.Bild> Fotos(params Foto[] fotos)
        {
            var kamera = Path.Combine(_ordner, "kamera");
            Directory.CreateDirectory(kamera);
            var dateien = new List<string>();
            DateTime? zuletzt = null;
            foreach (var f in fotos)
            {
                // The capture time is the date of the photo's own Tag, or else the shared Tag,
                // plus the hh:mm clock time. For example, "14:05" on that day gives 14:05:00. Any
                // other format throws a FormatException.
                var zeit = (f.Tag ?? Tag).Date
                    + TimeSpan.ParseExact(f.Uhrzeit, "hh\\:mm", CultureInfo.InvariantCulture);
                // Times must rise strictly across the whole list, across days too. Two photos with
                // the same minute are rejected.
                if (zuletzt is { } z && zeit <= z)
                    throw new InvalidOperationException("Aufnahmezeiten nicht aufsteigend bei " + f.Datei + ".");
                zuletzt = zeit;
                var pfad = Path.Combine(kamera, f.Datei);
                var exif = new MusterExif(zeit, "+01:00", 1, false, "Musterkamera MK-1");
                File.WriteAllBytes(pfad, Musterbilder.AlsJpeg(f.Bild, exif, 88));
                dateien.Add(pfad);
            }
            var import = new Import.BildImport();
            import.Vorbereiten(P, A, dateien);
            var neu = import.Uebernehmen(P);
            // The import may skip files, so a short count aborts the sample. The import report's
            // summary goes into the message.
            return neu.Count != fotos.Length
                ? throw new InvalidOperationException("Nicht alle Fotos übernommen: " + import.Bericht.Zusammenfassung())
                : neu;
        }

        /// <summary>Neuen Punkt mit Titel und Felderwerten anlegen. Ein Feldschlüssel,
        /// den diese Vorlage nicht kennt, bricht die Erzeugung ab – ein Tippfehler darf
        /// kein Muster liefern, dem ein Pflichtfeld lautlos fehlt.</summary>
        public Modell.Punkt Punkt(string titel, params (string Schluessel, string Wert)[] werte)
        {
            var pu = P.NeuerPunkt(titel);
            foreach (var (schl, wert) in werte)
            {
                // An unknown key throws before SetzeWert runs, so no unchecked value reaches the
                // point.
                Pruefe(P.Vorlage.FeldMit(schl) ?? throw new ArgumentException(
                           $"Feld „{schl}“ gibt es in der Vorlage „{P.Vorlage.Id}“ nicht."), wert);
                pu.SetzeWert(schl, wert);
            }
            return pu;
        }

        /// <summary>Bild einem Punkt in der angegebenen Rolle zuordnen und
        /// beschriften.</summary>
        public Modell.Bild Zu(Modell.Punkt pu, Modell.Bild b, string rolle, string kurz, string lang = "")
        {
            // The role is checked before anything is added, so a failed call leaves the point and
            // the image unchanged.
            if (P.Vorlage.Rolle(rolle) is null)
                throw new ArgumentException($"Bildrolle „{rolle}“ gibt es in der Vorlage „{P.Vorlage.Id}“ nicht.");
            pu.Zuordnungen.Add(new Modell.Zuordnung(
                b.Id, rolle, Modell.Bildgroesse.Automatisch));
            b.Kurztext = kurz;
            // An empty lang keeps any existing Langtext. Detail, by contrast, always overwrites
            // it.
            if (lang.Length > 0) b.Langtext = lang;
            return b;
        }

        /// <summary>Detail einer Übersicht mit roter Markierung anlegen und
        /// beschriften.</summary>
        public Modell.Bild Detail(Modell.Bild uebersicht, Modell.Rechteck bereich,
            string kurz, string lang = "")
        {
            var d = P.NeuesDetail(uebersicht, bereich, Modell.Markierungsfarbe.Rot);
            d.Kurztext = kurz;
            d.Langtext = lang;
            return d;
        }

        /// <summary>Schwärzung auf das Original des gegebenen Bildes legen.</summary>
        public void Schwaerze(Modell.Bild b, Modell.Rechteck bereich)
        {
            var o = P.Original(b.OriginalId)
                        ?? throw new InvalidOperationException("Original fehlt.");
            // The redaction goes on the original, not on b. The list is rebuilt and assigned
            // rather than appended to.
            o.Schwaerzungen = [.. o.Schwaerzungen, new Modell.Schwaerzung(Guid.NewGuid(), bereich)];
        }

        /// <summary>Abschlussfrage bestätigen und speichern.</summary>
        public (ProjektAblage A, Modell.Projekt P) Fertig()
        {
            // This is set before saving, so the stored project has the question confirmed.
            P.AbschlussfrageBestaetigt = true;
            A.Speichern(P);
            return (A, P);
        }
    }
}
