namespace BribeRio.FotoReport.Kern.Pruefung;

using BribeRio.FotoReport.Kern.Modell;
using BribeRio.FotoReport.Kern.Vorlagen;

/// <summary>Eine Unvollständigkeit.</summary>
/// <param name="Grund">Eine begründete Lücke: Grund geht ins Prüfprotokoll, das Merkmal wird nicht erzwungen.</param>
public sealed record Luecke(LueckenArt Art, Guid? PunktId, string? Punktkennung, string Schluessel, string Text, string? Grund = null)
{
    /// <summary>Eine ohne Grund gemeldete Lücke blockiert den Export ebenso wie ein Pflichtverstoß.</summary>
    public bool Begruendet => !string.IsNullOrWhiteSpace(Grund);

    /// <summary>Punktkennung und Text für Protokoll und Anzeige zusammen; der Grund folgt in Klammern.</summary>
    public string Volltext => (Punktkennung is null ? "" : Punktkennung + " · ") + Text
                            + (Begruendet ? " (Grund: " + Grund + ")" : "");
}

/// <summary>Das Ergebnis einer Prüfung.</summary>
public sealed record Pruefergebnis(IReadOnlyList<Luecke> Luecken)
{
    /// <summary>
    /// Justified gaps also make this false. Offene counts only the gaps without a reason.
    /// </summary>
    public bool Vollstaendig => Luecken.Count == 0;

    /// <summary>Lücken mit Grund gelten gemeldet, andere verhindern den Abschluss und blockieren den Export.</summary>
    public int Begruendete => Luecken.Count(l => l.Begruendet);
    public int Offene => Luecken.Count(l => !l.Begruendet);

    /// <summary>„Vollständig" oder Zahl und Art der Lücken.</summary>
    public string Kurztext => Vollstaendig
        ? "Vollständig"
        : Begruendete == Luecken.Count
            ? $"Unvollständig · {Luecken.Count} begründet"
            : $"Unvollständig · {Luecken.Count} {(Luecken.Count == 1 ? "Lücke" : "Lücken")}";

    /// <summary>
    /// Report-wide gaps carry a null PunktId and are never returned here.
    /// </summary>
    public IEnumerable<Luecke> Von(Guid punktId) => Luecken.Where(l => l.PunktId == punktId);
}

/// <summary>
/// Prüft die Vollständigkeit eines Berichts.
/// </summary>
public static class Vollstaendigkeit
{
    /// <param name="nurFreigegebeneBilder">Zählt für die Pflichtrollen nur freigegebene Aufnahmen;
    /// die Erfassungs-Filmstreifen prüfen weiter alle Aufnahmen, PDF und Vorab-PDF derselben Unterlage sollen sich
    /// aber nicht unterscheiden.</param>
    public static Pruefergebnis Pruefe(Projekt p, IEnumerable<Punkt>? punkte = null,
                                       bool nurFreigegebeneBilder = false,
                                       Func<Original, bool>? originalVorhanden = null)
    {
        var luecken = new List<Luecke>();
        // punkte replaces the project's points, and an empty subset also triggers the no-point
        // gap.
        var pkt = (punkte ?? p.Punkte).ToList();

        // Berichtsweite Pflichtfelder und Werttypen.
        foreach (var f in p.Berichtsfelder)
        {
            var wert = p.Berichtswert(f.Schluessel);
            // An empty required value yields only the missing-value gap. Empty optional values
            // still go through IstGueltig.
            if (f.Pflicht && wert.Length == 0) luecken.Add(new(LueckenArt.Berichtsfeld, null, null, f.Schluessel, f.Bezeichnung + " fehlt"));
            else if (!Feldwerte.IstGueltig(f, wert))
                luecken.Add(new(LueckenArt.UngueltigerWert, null, null, f.Schluessel,
                    $"{f.Bezeichnung}: „{wert}“ ist kein gültiger Wert ({Feldwerte.Hinweis(f)})"));
        }

        if (pkt.Count == 0) luecken.Add(new(LueckenArt.KeinPunkt, null, null, "", "Der Bericht hat noch keinen Dokumentationspunkt"));

        foreach (var pu in pkt)
        {
            foreach (var f in p.Vorlage.Felder)
            {
                var wert = pu.Wert(f.Schluessel);
                if (f.Pflicht && wert.Length == 0) luecken.Add(new(LueckenArt.Punktfeld, pu.Id, pu.Kennung, f.Schluessel, f.Bezeichnung + " fehlt"));
                else if (!Feldwerte.IstGueltig(f, wert))
                    luecken.Add(new(LueckenArt.UngueltigerWert, pu.Id, pu.Kennung, f.Schluessel,
                        $"{f.Bezeichnung}: „{wert}“ ist kein gültiger Wert ({Feldwerte.Hinweis(f)})"));
            }
            foreach (var rolle in p.Vorlage.Rollen.Where(r => r.Pflicht))
            {
                // Dangling ids map to null and hidden photos never count. With
                // nurFreigegebeneBilder only approved photos count. Example: Benoetigt 2 with one
                // hidden and one usable photo gives 1.
                var nutzbar = pu.BilderIn(rolle.Schluessel).Select(p.Bild)
                    .Count(b => b is not null && !b.Ausgeblendet && (!nurFreigegebeneBilder || b.Freigegeben));
                if (nutzbar < rolle.Benoetigt)
                {
                    // The count form "1 von 2 Aufnahmen" appears only when more than one photo is
                    // needed and at least one is usable. Otherwise the role is reported as
                    // missing.
                    var text = rolle.Benoetigt > 1 && nutzbar > 0
                        ? $"{rolle.Bezeichnung}: {nutzbar} von {rolle.Benoetigt} Aufnahmen"
                        : rolle.Bezeichnung + " fehlt";
                    var grund = pu.FehlGrund(rolle.Schluessel);
                    // A recorded reason does not remove the gap. It is still listed and only
                    // counts as justified.
                    luecken.Add(new(LueckenArt.Bildrolle, pu.Id, pu.Kennung, rolle.Schluessel, text,
                        grund.Length > 0 ? grund : null));
                }
            }
            foreach (var zu in pu.Zuordnungen)
            {
                var b = p.Bild(zu.BildId);
                // Hidden or unknown photos are skipped, so their originals and detail frames are
                // never checked.
                if (b is null || b.Ausgeblendet) continue;
                var o = p.Original(b.OriginalId);
                // && binds tighter than ||. Without originalVorhanden, only the Original record is
                // checked, not the file.
                if (o is null || originalVorhanden is not null && !originalVorhanden(o))
                    luecken.Add(new(LueckenArt.OriginalFehlt, pu.Id, pu.Kennung, zu.Rolle, b.Kennung + ": Originaldatei fehlt oder wurde verändert"));
                // Ein Detailrahmen ohne Ausschnitt: das Zielbild fehlt
                // oder ist ausgeblendet.
                foreach (var a in b.Anmerkungen.Where(a => a.Art == AnmerkungsArt.Detail))
                {
                    // A detail frame with no target id is also reported as orphaned.
                    var ziel = a.ZielBildId is { } zid ? p.Bild(zid) : null;
                    if (ziel is null || ziel.Ausgeblendet)
                        luecken.Add(new(LueckenArt.VerwaisteMarkierung, pu.Id, pu.Kennung, zu.Rolle, b.Kennung + ": Detailrahmen " + a.Nummer + " ohne Ausschnitt"));
                }
            }
        }

        // Added last, so it always ends the list.
        if (!p.AbschlussfrageBestaetigt)
            luecken.Add(new(LueckenArt.Abschlussfrage, null, null, "abschlussfrage", "Abschlussfrage noch nicht bestätigt: " + p.Vorlage.Abschlussfrage));
        return new(luecken);
    }
}
